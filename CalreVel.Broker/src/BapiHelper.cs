/*
 * Wraps one native broker DLL behind IBapi. The constructor loads the library and creates a broker
 * handle through RpcbCreate, and every later member passes that handle to an entry point that
 * Native looks up on first use and caches by export name. Reads copy the text that the entry point
 * wrote into one of MemoryManager's fixed buffers, and writes pass plain strings. Login and Logoff
 * work by setting the CONNECTED property and reading it back. Free gives up the handle and zeroes
 * it, so a second Free does nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CalreVel.Broker
{
    /// <summary>
    /// IBapi over one version of the native broker DLL. The versions export the same entry points
    /// under different file names, so each versioned helper only names its DLL; the entry points are
    /// bound through P/Invoke (LoadLibrary/GetProcAddress). Replies are read from MemoryManager's
    /// buffers: properties (RpcbPropGet), user properties (RpcbUserPropGet) and calls (RpcbCall).
    /// </summary>
    public abstract class BapiHelper : IBapi
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate IntPtr CreateFn();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool FreeFn(IntPtr broker);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate int GetFn(IntPtr broker, string name, IntPtr output);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate int SetFn(IntPtr broker, string name, string value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate int ParamSetFn(IntPtr broker, int index, int type, string value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate int MultSetFn(IntPtr broker, int index, string subscript, string value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CallFn(IntPtr broker, IntPtr output);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate int ContextFn(IntPtr broker, string context);

        /// <summary>
        /// Optional callback that receives the server and port after a successful Login; it may be
        /// null because it is invoked with ?..
        /// </summary>
        private readonly Action<string, int> _serverDelegate;
        private readonly IntPtr _module;
        /// <summary>
        /// Bound delegates keyed by export name, filled by Native so GetProcAddress runs at most
        /// once per entry point for each instance.
        /// </summary>
        private readonly Dictionary<string, Delegate> _entryPoints = new Dictionary<string, Delegate>();
        /// <summary>
        /// Native broker handle from RpcbCreate; every entry point receives it, and Free sets it
        /// back to zero.
        /// </summary>
        private IntPtr _broker;

        protected BapiHelper(string dllName, Action<string, int> serverDelegate)
        {
            _serverDelegate = serverDelegate;
            _module = LoadLibrary(dllName);
            if (_module == IntPtr.Zero)
                throw new DllNotFoundException(string.Format("{0} (error {1})", dllName, Marshal.GetLastWin32Error()));
            // The create entry point is bound and cached like the others, so each instance owns a
            // handle from construction on.
            _broker = Native<CreateFn>("RpcbCreate")();
        }

        /// <summary>
        /// The entry point of the loaded DLL, bound on its first use.
        /// </summary>
        private T Native<T>(string name) where T : class
        {
            Delegate entryPoint;
            // On a miss the export is wrapped in a delegate of type T and stored under its name,
            // so each name must always be asked for with the same T; with a different T, the as
            // cast yields null.
            if (!_entryPoints.TryGetValue(name, out entryPoint))
            {
                IntPtr proc = GetProcAddress(_module, name);
                if (proc == IntPtr.Zero)
                    throw new EntryPointNotFoundException(name);
                entryPoint = Marshal.GetDelegateForFunctionPointer(proc, typeof(T));
                _entryPoints[name] = entryPoint;
            }
            return entryPoint as T;
        }

        #region Properties
        public string Server => GetProperty("SERVER");

        public int Port
        {
            get
            {
                int port;
                // Empty or non-numeric text gives 0; for example "abc" gives 0 and "9200" gives
                // 9200.
                return int.TryParse(GetProperty("LISTENERPORT"), out port) ? port : 0;
            }
        }

        public string UserName => GetUserProperty("NAME");
        public string UserSSN => GetUserProperty("SSN");
        public string Division => GetUserProperty("DIVISION");
        public string SiteNumber => GetUserProperty("SITENUMBER");
        public string SiteName => GetUserProperty("SITENAME");
        public string UserDUZ => GetUserProperty("DUZ");

        public bool Connected
        {
            get
            {
                string connected = GetProperty("CONNECTED");
                // "1", or "true" in any case, means connected; any other text, including empty,
                // means not connected.
                return connected == "1" || string.Equals(connected, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public string Error { get; private set; } = string.Empty;
        #endregion

        #region Calls
        public string GetProperty(string name)
        {
            return Get("RpcbPropGet", name, MemoryManager.Instance.RpcbPropGetPtr());
        }

        private string GetUserProperty(string name)
        {
            return Get("RpcbUserPropGet", name, MemoryManager.Instance.RpcbUserPropGetPtr());
        }

        private string Get(string entryPoint, string name, IntPtr output)
        {
            // The integer the entry point returns is ignored; the result is only the text it wrote
            // to the output buffer, which PtrToStringAnsi copies into a managed string.
            Native<GetFn>(entryPoint)(_broker, name, output);
            return Marshal.PtrToStringAnsi(output);
        }

        public void SetProperty(string name, string value)
        {
            Native<SetFn>("RpcbPropSet")(_broker, name, value);
        }

        public void SetParam(int index, int type, string value)
        {
            Native<ParamSetFn>("RpcbParamSet")(_broker, index, type, value);
        }

        public void SetMultiParam(int index, int location, string value)
        {
            // The subscript is the decimal text of location, so 3 is sent as "3".
            Native<MultSetFn>("RpcbMultSet")(_broker, index, location.ToString(), value);
        }

        public string CallRpc()
        {
            IntPtr output = MemoryManager.Instance.RpcbCallPtr();
            // The return code is ignored here as well; the reply is read from the call buffer.
            Native<CallFn>("RpcbCall")(_broker, output);
            return Marshal.PtrToStringAnsi(output);
        }

        /// <summary>
        /// An empty server lets the native broker offer its list of saved servers. Returns 1 when
        /// connected, and then hands the server and port that were reached to the server delegate;
        /// else 0, with the broker's error text in Error.
        /// </summary>
        public int Login(string server, int port, string securityToken)
        {
            // Cleared first so that a successful login leaves no error text from an earlier
            // failure.
            Error = string.Empty;
            SetProperty("SERVER", server);
            SetProperty("LISTENERPORT", port.ToString());
            SetProperty("SECURITYTOKEN", securityToken);
            // Setting CONNECTED to "1" is the step that asks the broker to connect with the three
            // properties set just before it, so those must come first; Connected then reads back
            // the outcome.
            SetProperty("CONNECTED", "1");
            if (!Connected)
            {
                Error = GetProperty("ERROR");
                return 0;
            }
            // Server and Port are read back from the broker, so when the server argument is empty
            // the callback gets the server that was actually reached.
            _serverDelegate?.Invoke(Server, Port);
            return 1;
        }

        public int Logoff(string server, int port)
        {
            SetProperty("CONNECTED", "0");
            // Returns 1 only when CONNECTED reads back as not connected after being set to "0".
            return Connected ? 0 : 1;
        }

        public bool ContextCreate(string context)
        {
            // Any nonzero return from the entry point counts as success.
            return Native<ContextFn>("RpcbCreateContext")(_broker, context) != 0;
        }

        public bool Free()
        {
            // A zero handle means it was already freed, so a repeated Free returns false without
            // calling the DLL.
            if (_broker == IntPtr.Zero)
                return false;
            bool freed = Native<FreeFn>("RpcbFree")(_broker);
            // The handle is cleared whatever RpcbFree returned, so RpcbFree is never called twice
            // on the same handle.
            _broker = IntPtr.Zero;
            return freed;
        }
        #endregion
    }
}
