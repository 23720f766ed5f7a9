using PInvoke;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace CalreVel.Broker.Login.Util
{
    /// <summary>
    /// Singleton that polls top-level windows on a background task and pulls sign-in error and
    /// confirmation popups in front of the sign-on window.
    /// </summary>
    public class BrokerLoginMonitor
    {

        private CancellationTokenSource _tokenSource = null;
        private static readonly Lazy<BrokerLoginMonitor> _lazyInstance = new Lazy<BrokerLoginMonitor>(() => new BrokerLoginMonitor());
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        const int HWND_TOPMOST = -1;
        const int HWND_NOTOPMOST = -2;

        const string ERROR_WND_TITLE = "Error";
        const string ACCESS_CODE_CONFIRMATION_WND_TITLE = "Calrevel";

        const string ERROR_WND_CLASS = "#32770 (Dialog)";
        const string INVALID_ACCESS_VERIFY = "Not a valid ACCESS CODE/VERIFY CODE pair.";

        const string STATIC_WND_CLASS = "Static";

        const string CALREVEL_SIGN_ON_WND_TITLE = "CalreVel Sign-on";
        const string CALREVEL_SIGN_ON_WND_CLASS = "TfrmSignon";

        const string BUTTON_WND_CLASS = "Button";
        const string ERROR_WND_OK = "OK";

        // singleton instance
        public static BrokerLoginMonitor Instance => _lazyInstance.Value;

        [DllImport("user32.dll")]
        static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();

        /// <summary>
        /// Each call creates a new token source and loop; Stop cancels only the most recent one.
        /// </summary>
        public void Start()
        {
            try
            {
                _tokenSource = new CancellationTokenSource();
                CancellationToken token = _tokenSource.Token;
                Task.Factory.StartNew(() =>
                {
                    bool signOnWndFound = false;
                    bool accessVerificationFound = false;
                    IntPtr errorMessageWnd;
                    IntPtr accessVerificationWnd;
                    // The loop watches its own token, since Stop sets the shared source to null
                    // from another thread and a later Start replaces it.
                    while (!token.IsCancellationRequested)
                    {
                        token.ThrowIfCancellationRequested();
                        errorMessageWnd = User32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, ERROR_WND_TITLE);
                        accessVerificationWnd = User32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, ACCESS_CODE_CONFIRMATION_WND_TITLE);
                        if (errorMessageWnd != IntPtr.Zero)
                        {
                            // Error: Not a valid ACCESS CODE/VERIFY CODE pair.
                            if (signOnWndFound == false)
                            {
                                IntPtr errorWndText = User32.FindWindowEx(errorMessageWnd,
                                                IntPtr.Zero, STATIC_WND_CLASS, INVALID_ACCESS_VERIFY);
                                if (errorWndText != IntPtr.Zero)
                                {
                                    if (BringWindowToTop(errorMessageWnd))
                                    {
                                        signOnWndFound = true;
                                    }
                                }
                            }
                            // Polls more slowly while a popup is open, and faster (100 ms) while
                            // waiting for one.
                            Thread.Sleep(500);
                        }
                        else if (accessVerificationWnd != IntPtr.Zero)
                        {
                            // Raised once regardless of whether BringWindowToTop succeeds, unlike
                            // the error path, which retries until it succeeds.
                            if (accessVerificationFound == false)
                            {
                                BringWindowToTop(accessVerificationWnd);
                                accessVerificationFound = true;
                            }
                            Thread.Sleep(500);
                        }
                        else
                        {
                            signOnWndFound = false;
                            accessVerificationFound = false;
                            Thread.Sleep(100);
                        }
                    }
                });
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Cancellation is only observed at the top of the loop, so the task can run up to one more
        /// sleep before ending.
        /// </summary>
        public void Stop()
        {
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource = null;
            }
        }

        /**
         * Function to bring the Error Message window on Top most and focus to the OK button of that error message window
         * 
         * When the Error Message window already at Top most, and the user pressed the Enter Key instead of mouse click the OK button,
         * the focus is on the Log on button,  in this case we need to set the focus properly, else the execution utilty will 
         * not receive the expecting event and the application will wait for ever.
         */
        private bool BringWindowToTop(IntPtr errorWnd)
        {
            try
            {
                if (errorWnd == IntPtr.Zero)
                {
                    return false;
                }

                // Without the sign-on window there is nothing to raise the popup above, so it
                // reports failure and the caller retries on the next poll.
                IntPtr signOnWnd = User32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, CALREVEL_SIGN_ON_WND_CLASS, CALREVEL_SIGN_ON_WND_TITLE);
                if (signOnWnd == IntPtr.Zero)
                {
                    return false;
                }

                var errorWndThreadId = User32.GetWindowThreadProcessId(errorWnd, out _);
                var signOnWndThreadId = User32.GetWindowThreadProcessId(signOnWnd, out _);

                // Joining the input queues of both windows' threads and of this (calling) thread
                // lets the focus and activation calls below take effect on windows owned by
                // another thread; the attachments are undone afterwards.
                User32.AttachThreadInput(signOnWndThreadId, errorWndThreadId, true);
                User32.AttachThreadInput(GetCurrentThreadId(), errorWndThreadId, true);
                // bring the error window to the top-most
                User32.SetWindowPos(errorWnd, new IntPtr(HWND_TOPMOST), 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOMOVE);
                // bring the sign-on window back to lower window
                User32.SetWindowPos(signOnWnd, new IntPtr(HWND_NOTOPMOST), 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_SHOWWINDOW);
                User32.SetForegroundWindow(errorWnd);
                SetFocus(errorWnd);
                SetActiveWindow(errorWnd);
                User32.AttachThreadInput(GetCurrentThreadId(), errorWndThreadId, false);
                User32.AttachThreadInput(signOnWndThreadId, errorWndThreadId, false);

                /// focus to the OK button
                IntPtr errorWndOK = User32.FindWindowEx(errorWnd, IntPtr.Zero, BUTTON_WND_CLASS, ERROR_WND_OK);
                if (errorWndOK != IntPtr.Zero)
                {
                    // move the dialog focus to the Ok button
                    User32.SendMessage(errorWnd, User32.WindowMessage.WM_NEXTDLGCTL, errorWndOK, new IntPtr(1));
                }

                _logger.Info("Bring the CalreVel Sigin-on window to top most");

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }
    }
}
