/*
 * Wraps access to a remote share for the lifetime of one object: the constructor connects and
 * Dispose disconnects, so a using block bounds the connection. Connect first tries a ShareSession
 * when a user name is given, and only if that throws does it fall back to WNetAddConnection2 on
 * remoteName with the same credentials. Because the fallback discards the session, at most one of
 * the two mechanisms is active at a time. Disconnect cancels the WNet connection when connected is
 * set, then ends any session. Console output is suppressed when silent is set.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PrinterSensor
{
    internal sealed class NetworkConnection : IDisposable
    {
        public NetworkConnection(string remoteName, string userName, string password, bool silent)
        {
            // Fields are reset before the arguments are copied in; userName must not be null,
            // since StartSession calls Trim on it.
            this.session = null;
            this.remoteName = string.Empty;
            this.userName = string.Empty;
            this.password = string.Empty;
            this.connected = false;
            this.silent = false;
            this.remoteName = remoteName;
            this.userName = userName;
            this.password = password;
            this.silent = silent;
            this.Connect();
        }

        public void Dispose()
        {
            this.Disconnect();
        }

        /// <summary>
        /// ANSI entry point; password and user name are marshalled as by-ref VB strings, and the
        /// result is a Win32 error code, zero on success.
        /// </summary>
        [DllImport("mpr.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Ansi, EntryPoint = "WNetAddConnection2A", ExactSpelling = true, PreserveSig = true, SetLastError = true, ThrowOnUnmappableChar = false)]
        private static extern int WNetAddConnection2(ref NetResource resource, [MarshalAs(UnmanagedType.VBByRefStr)] ref string password, [MarshalAs(UnmanagedType.VBByRefStr)] ref string userName, int flags);

        [DllImport("mpr", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Ansi, EntryPoint = "WNetCancelConnection2A", ExactSpelling = true, PreserveSig = true, SetLastError = true, ThrowOnUnmappableChar = false)]
        private static extern int WNetCancelConnection2([MarshalAs(UnmanagedType.VBByRefStr)] ref string name, int flags, int force);

        private void Connect()
        {
            try
            {
                this.StartSession();
            }
            catch (Exception ex)
            {
                // Any failure from StartSession, including a failing Begin, discards the session
                // so EndSession later skips it.
                ProjectData.SetProjectError(ex);
                this.session = null;
                if (!this.silent)
                {
                    Console.WriteLine(ex.Message.Trim());
                }
                if (!this.silent)
                {
                    Console.WriteLine(StringTable.ci(364652270));
                }
                // Fallback: the remote resource is described with fixed type, scope, display and
                // usage values and no local name or provider, so no local device name is
                // redirected.
                NetworkConnection.NetResource structure = default;
                structure.Type = 2;
                structure.Scope = 1;
                structure.DisplayType = 3;
                structure.Usage = 1;
                structure.RemoteName = this.remoteName;
                structure.LocalName = null;
                structure.Provider = null;
                // A positive result is a Win32 error code; the thrown message combines the session
                // failure text with the Win32 text.
                if (NetworkConnection.WNetAddConnection2(ref structure, ref this.password, ref this.userName, 0) > 0)
                {
                    // Read once, before the console write can overwrite it.
                    int lastError = Marshal.GetLastWin32Error();
                    if (!this.silent)
                    {
                        Console.WriteLine(new Win32Exception(lastError).Message);
                    }
                    throw new Exception(string.Format(StringTable.ci(364652171), ex.Message, new Win32Exception(lastError).Message));
                }
                // connected is set only here, so Disconnect cancels only a connection this object
                // added.
                this.connected = true;
                ProjectData.ClearProjectError();
            }
        }

        private void Disconnect()
        {
            if (this.connected)
            {
                if (!this.silent)
                {
                    Console.WriteLine(StringTable.ci(364652194));
                }
                // The result of the cancel is ignored, so EndSession still runs afterwards.
                NetworkConnection.WNetCancelConnection2(ref this.remoteName, 1, 2);
            }
            this.EndSession();
        }

        private void StartSession()
        {
            // With a blank user name no session is started and no exception occurs, so Connect
            // makes no connection at all.
            if (this.userName.Trim().Length > 0)
            {
                if (!this.silent)
                {
                    Console.WriteLine(StringTable.ci(364652354));
                }
                this.session = new ShareSession(this.userName, this.password);
                this.session.Begin();
            }
        }

        private void EndSession()
        {
            if (this.session != null)
            {
                if (!this.silent)
                {
                    Console.WriteLine(StringTable.ci(364652396));
                }
                this.session.End();
            }
        }

        private ShareSession session;
        private string remoteName;
        private string userName;
        private string password;
        private bool connected;
        private bool silent;

        /// <summary>
        /// Field order follows the Win32 NETRESOURCE layout that the marshaller passes to
        /// WNetAddConnection2, so reordering breaks the call; Comment is left null.
        /// </summary>
        public struct NetResource
        {
            public int Type;
            public int Scope;
            public int DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }
    }
}
