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
        public delegate void ErrorHandler(string p0);
        public delegate void ResultHandler(double p0, double p1, bool p2);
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
            ResultHandler m2 = Notify_PingSuccess;
            ResultHandler m3;
            do
            {
                m3 = m2;
                ResultHandler m4 = (ResultHandler)System.Delegate.Combine(m3, NewHandler);
                m2 = System.Threading.Interlocked.CompareExchange(ref Notify_PingSuccess, m4, m3);
            }
            while (m2 != m3);
        }

        public void RemoveResultHandler(ResultHandler HandlerToDelete)
        {
            ResultHandler m2 = Notify_PingSuccess;
            ResultHandler m3;
            do
            {
                m3 = m2;
                ResultHandler m4 = (ResultHandler)System.Delegate.Remove(m3, HandlerToDelete);
                m2 = System.Threading.Interlocked.CompareExchange(ref Notify_PingSuccess, m4, m3);
            }
            while (m2 != m3);
        }

        public void AddErrorHandler(ErrorHandler NewHandler)
        {
            ErrorHandler m2 = Notify_PingFailure;
            ErrorHandler m3;
            do
            {
                m3 = m2;
                ErrorHandler m4 = (ErrorHandler)System.Delegate.Combine(m3, NewHandler);
                m2 = System.Threading.Interlocked.CompareExchange(ref Notify_PingFailure, m4, m3);
            }
            while (m2 != m3);
        }

        public void RemoveErrorHandler(ErrorHandler HandlerToDelete)
        {
            ErrorHandler m2 = Notify_PingFailure;
            ErrorHandler m3;
            do
            {
                m3 = m2;
                ErrorHandler m4 = (ErrorHandler)System.Delegate.Remove(m3, HandlerToDelete);
                m2 = System.Threading.Interlocked.CompareExchange(ref Notify_PingFailure, m4, m3);
            }
            while (m2 != m3);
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
            double num = 0.0;
            if (mPreviousReply > -1.0)
            {
                checked
                {
                    num = Math.Abs((double)e.Reply.RoundtripTime - mPreviousReply);
                }
            }
            if (!m_RunningAsService)
            {
                checked
                {
                    Console.WriteLine(string.Format(StringResolver.ResolveString(113762094), e.Reply.Address, e.Reply.Buffer.Length, e.Reply.RoundtripTime, pingTimeout, num));
                }
            }
            Notify_PingSuccess?.Invoke(num, e.Reply.RoundtripTime, mPreviousReply > -1.0);
        }
    }
}
