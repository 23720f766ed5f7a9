/*
 * Owns one block of unmanaged memory from AllocHGlobal and hands out its pointer, by default
 * zeroing the whole block first. The block is freed on Release or Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace CalreVel.Broker
{
    public class Memory : IDisposable
    {
        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory")]
        private static extern void RtlZeroMemory(IntPtr dst, int length);

        private IntPtr buffer_ = IntPtr.Zero;
        private int size_ = 0;

        public Memory(int size)
        {
            this.Alloc(size);
        }

        public void Alloc(int size)
        {
            this.buffer_ = Marshal.AllocHGlobal(size);
            this.size_ = size;
        }

        /// <summary>
        /// By default every call clears all size_ bytes, so data from the last use is lost. Zeroing
        /// is skipped when nothing is allocated.
        /// </summary>
        public IntPtr DataPtr(bool zeroMemory = true)
        {
            if (zeroMemory)
            {
                if (buffer_ != IntPtr.Zero && size_ > 0)
                    RtlZeroMemory(buffer_, size_);
            }
            return buffer_;
        }

        public void Release()
        {
            // Release can run more than once, because the pointer is reset to IntPtr.Zero after
            // freeing.
            this.size_ = 0;
            if (this.buffer_ != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.buffer_);
                this.buffer_ = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            this.Release();
        }
    }
}
