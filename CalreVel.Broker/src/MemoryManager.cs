/*
 * Keeps three fixed unmanaged buffers keyed by RpcType, shared through the lazily created
 * Instance. Each Ptr method zeroes its buffer before returning it, so a caller must read a result
 * before asking for the same pointer again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalreVel.Broker
{
    public class MemoryManager : Dictionary<RpcType, Memory>, IDisposable
    {
        private static readonly Lazy<MemoryManager> _lazyInstance = new Lazy<MemoryManager>(() => new MemoryManager());

        public static MemoryManager Instance { get { return _lazyInstance.Value; } }

        public MemoryManager()
        {
            // The sizes are 255 bytes, 65535 bytes and 52428800 bytes (50 × 1024 × 1024).
            this.Add(RpcType.RpcbPropGet, new Memory(255));
            this.Add(RpcType.RpcbUserPropGet, new Memory(65535));
            this.Add(RpcType.RpcbCall, new Memory(52428800));
        }

        public void Dispose()
        {
            this.Release();
        }

        private void Release()
        {
            // After this the dictionary is empty, and the Ptr methods throw KeyNotFoundException.
            this.Values.ToList().ForEach(item => item.Dispose());
            this.Clear();
        }

        public IntPtr RpcbPropGetPtr()
        {
            return this[RpcType.RpcbPropGet].DataPtr(true);
        }

        public IntPtr RpcbUserPropGetPtr()
        {
            return this[RpcType.RpcbUserPropGet].DataPtr(true);
        }

        public IntPtr RpcbCallPtr()
        {
            return this[RpcType.RpcbCall].DataPtr(true);
        }

    }
}
