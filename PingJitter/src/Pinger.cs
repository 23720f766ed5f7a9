using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Devices;

namespace PingJitter
{
    [GeneratedCode("MyTemplate", "11.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class ComputerDevices : Computer
    {
        [DebuggerHidden]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ComputerDevices()
        {
        }
    }
}

namespace PingJitter
{
    public sealed class PingMonitor
    {
        public delegate void ErrorHandler(string errorMessage);
        public delegate void ResultHandler(double jitter, double latency, bool success);
        private string SitePath = string.Empty;
        private double mPreviousReply = 0.0;
        private bool m_RunningAsService = false;
        private int pingTimeout = 64;
        private ResultHandler Notify_PingSuccess;
        private ErrorHandler Notify_PingFailure;

        public PingMonitor(string Site, bool RunningAsService)
        {
            SitePath = Site;
            m_RunningAsService = RunningAsService;
        }

        public void AddResultHandler(ResultHandler NewHandler)
        {
            ResultHandler current = Notify_PingSuccess;
            ResultHandler expected;
            do
            {
                expected = current;
                ResultHandler updated = (ResultHandler)System.Delegate.Combine(expected, NewHandler);
                current = System.Threading.Interlocked.CompareExchange(ref Notify_PingSuccess, updated, expected);
            }
            while (current != expected);
        }

        public void RemoveResultHandler(ResultHandler HandlerToDelete)
        {
            ResultHandler current = Notify_PingSuccess;
            ResultHandler expected;
            do
            {
                expected = current;
                ResultHandler updated = (ResultHandler)System.Delegate.Remove(expected, HandlerToDelete);
                current = System.Threading.Interlocked.CompareExchange(ref Notify_PingSuccess, updated, expected);
            }
            while (current != expected);
        }

        public void AddErrorHandler(ErrorHandler NewHandler)
        {
            ErrorHandler current = Notify_PingFailure;
            ErrorHandler expected;
            do
            {
                expected = current;
                ErrorHandler updated = (ErrorHandler)System.Delegate.Combine(expected, NewHandler);
                current = System.Threading.Interlocked.CompareExchange(ref Notify_PingFailure, updated, expected);
            }
            while (current != expected);
        }

        public void RemoveErrorHandler(ErrorHandler HandlerToDelete)
        {
            ErrorHandler current = Notify_PingFailure;
            ErrorHandler expected;
            do
            {
                expected = current;
                ErrorHandler updated = (ErrorHandler)System.Delegate.Remove(expected, HandlerToDelete);
                current = System.Threading.Interlocked.CompareExchange(ref Notify_PingFailure, updated, expected);
            }
            while (current != expected);
        }

        public void StartPing(double previousReply)
        {
            mPreviousReply = previousReply;
            // First set up Ping
            // Create a new instance of the Ping class.
            System.Net.NetworkInformation.Ping thePing = new System.Net.NetworkInformation.Ping();
            thePing.PingCompleted += PingCompletedCallBack;

            int timeout = 2000;

            // 1. Create a PingOptions object.
            PingOptions options = new PingOptions(pingTimeout, true);

            // 2. Create a 32 byte 'a' char buffer.
            int bufferSize = 32;
            var sb = new System.Text.StringBuilder();
            sb.Append('a', bufferSize);
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(sb.ToString());

            // 3. Send the ping to the remote machine.
            thePing.SendAsync(SitePath, timeout, buffer, options, null);
        }

        private string SplitString(string value)
        {
            int i = 1;
            while (i < checked(value.Length - 1))
            {
                if (char.IsUpper(Conversions.ToChar(value.Substring(i, 1))))
                {
                    value = value.Insert(i, StringResolver.ResolveString(113762070));
                    i = checked(i + 2);
                }
                else
                {
                    i = checked(i + 1);
                }
            }
            return value;
        }

        private void PingCompletedCallBack(object sender, PingCompletedEventArgs e)
        {
            ((System.Net.NetworkInformation.Ping)sender).Dispose();
            if (e.Error != null)
            {
                Notify_PingFailure?.Invoke(e.Error.InnerException.Message);
                return;
            }
            IPStatus status = e.Reply.Status;
            if (status != IPStatus.Success)
            {
                if (status == IPStatus.TimedOut)
                {
                    if (!m_RunningAsService)
                    {
                        Console.WriteLine(string.Format(StringResolver.ResolveString(113761662), SitePath));
                    }
                    // The previous trip is passed on, so the next reply is compared with the last
                    // one received.
                    Notify_PingSuccess?.Invoke(0.0, mPreviousReply, false);
                    return;
                }
                Notify_PingFailure?.Invoke(string.Format(StringResolver.ResolveString(113762275), SplitString(e.Reply.Status.ToString()), (int)e.Reply.Status));
                return;
            }
            double jitter = 0.0;
            if (mPreviousReply > -1.0)
            {
                checked
                {
                    jitter = Math.Abs(e.Reply.RoundtripTime - mPreviousReply);
                }
            }
            if (!m_RunningAsService)
            {
                checked
                {
                    Console.WriteLine(string.Format(StringResolver.ResolveString(113762094), e.Reply.Address, e.Reply.Buffer.Length, e.Reply.RoundtripTime, pingTimeout, jitter));
                }
            }
            Notify_PingSuccess?.Invoke(jitter, e.Reply.RoundtripTime, mPreviousReply > -1.0);
        }
    }
}
