using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace PrinterSensor
{
    /// <summary>
    /// Runs the work between Begin and End with the given credentials for network access: the
    /// user ("DOMAIN\user" or "user") is logged on for outgoing connections only and the thread
    /// impersonates that logon. Begin throws when the logon fails.
    /// </summary>
    internal sealed class ShareSession
    {
        private const int LogonNewCredentials = 9;
        private const int LogonProviderWinNT50 = 3;

        private readonly string userName;
        private readonly string password;
        private IntPtr token = IntPtr.Zero;
        private WindowsImpersonationContext context;

        public ShareSession(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public void Begin()
        {
            int separator = userName.IndexOf('\\');
            string domain = separator < 0 ? null : userName.Substring(0, separator);
            if (!LogonUser(userName.Substring(separator + 1), domain, password, LogonNewCredentials, LogonProviderWinNT50, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            context = WindowsIdentity.Impersonate(token);
        }

        public void End()
        {
            if (context != null)
            {
                context.Undo();
                context = null;
            }
            if (token != IntPtr.Zero)
            {
                CloseHandle(token);
                token = IntPtr.Zero;
            }
        }
    }
}
