/*
 * Fires the BrokerKeepAliveEvent delegate again and again from a System.Timers.Timer, through one
 * lazily created shared instance. Start calls Stop first, so a repeated Start replaces the running
 * timer instead of adding a second one. Ticks run on a thread-pool thread, not on the caller's
 * thread.
 */
using System;
using System.Timers;

namespace CalreVel.Broker.Login.Util
{
    /// <summary>
    /// Broker Connection Synchronization singleton instance
    /// 
    /// Raises the broker keep alive event periodically so the current broker connection can be kept alive.
    /// </summary>
    /// 
    public class BrokerConnectionSync
    {
        private System.Timers.Timer _brokerKeepAliveTimer = null;
        private static readonly Lazy<BrokerConnectionSync> _lazyInstance = new Lazy<BrokerConnectionSync>(() => new BrokerConnectionSync());
        
        public Action BrokerKeepAliveEvent;

        // singleton instance
        public static BrokerConnectionSync Instance => _lazyInstance.Value;

        /// <summary>
        /// The interval is in milliseconds; zero or less makes the Timer constructor throw, the
        /// empty catch swallows it, and no timer runs because Stop has already cleared the old one.
        /// </summary>
        public void Start(int interval)
        {
            try
            {
                Stop();
                _brokerKeepAliveTimer = new System.Timers.Timer(interval);
                _brokerKeepAliveTimer.Elapsed += OnBrokerKeepAliveTimer_Elapsed;
                _brokerKeepAliveTimer.AutoReset = true;
                _brokerKeepAliveTimer.Enabled = true;
            }
            catch (Exception)
            {
            }
        }

        private void OnBrokerKeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // BRK - BROKER KEEP ALIVE
            BrokerKeepAliveEvent?.Invoke();
        }

        public void Stop()
        {
            if (_brokerKeepAliveTimer != null)
            {
                _brokerKeepAliveTimer.Stop();
                _brokerKeepAliveTimer.Dispose();
                // Clearing the field lets a later Stop, including the one inside Start, skip the
                // timer that is already disposed.
                _brokerKeepAliveTimer = null;
            }
        }
    }
}
