/*
 * Hosts a WPF MainToolbarView inside a COM-visible Windows Forms control and relays calls in both
 * directions. Inbound COM methods (SetViewMode, PressButton, DefaultToolbarSize, ShowButton,
 * EnableButton and PressEnableButton) re-raise their arguments as Action events. Each of them
 * first moves itself onto the dispatcher of the thread that created the control. In the other
 * direction, SetMode and SetToolbarSize are hidden from COM and raise ModeChanged and
 * ToolbarSizeChanged directly on the caller's thread. The view receives this control through
 * SetHostPtr during construction.
 */
using NLog;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Rad.DotNetCtrls.Common;
using Rad.DotNetCtrls.View;

namespace Rad.DotNetCtrls
{
    [Guid("64E712D0-8416-3734-89F8-0E27F896ABF3")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IAxExternalControls))]
    [ComSourceInterfaces(typeof(IAxExternalControlsEvents))]
    public class AxRadMainToolbar : RadUserControl, IAxExternalControls
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        [ComVisible(false)]
        public delegate void ModeChangedHandler(long id);
        public event ModeChangedHandler ModeChanged;

        [ComVisible(false)]
        public delegate void ToolbarSizeChangedHandler(long id);
        public event ToolbarSizeChangedHandler ToolbarSizeChanged;

        public event Action<long, bool> PressButtonEvent;
        public event Action<string> ViewModeEvent;
        public event Action<long> ToolbarSizeEvent;
        public event Action<long, bool> ShowButtonEvent;
        public event Action<long, bool> EnableButtonEvent;
        public event Action<long, bool, bool> PressEnableButtonEvent;

        /// <summary>
        /// This is captured by the field initializer, so it belongs to the thread that constructs
        /// the control. Every inbound method checks against this dispatcher.
        /// </summary>
        private System.Windows.Threading.Dispatcher _Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        ElementHost winformHost = new ElementHost();

        public AxRadMainToolbar()
        {
            InitializeComponent();
            MainToolbarView userCtrl = new MainToolbarView();
            winformHost.Child = userCtrl;
            winformHost.Dock = DockStyle.Fill;
            Controls.Add(winformHost);
            // The host reference is handed over after the view is docked and added to Controls but
            // before the view's own InitializeComponent runs.
            userCtrl.SetHostPtr(this);
            userCtrl.InitializeComponent();
            _logger.Info("Initialized the main toolbar");
        }

        #region Windows Generated Code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [ComVisible(true)]
        public void SetViewMode(string viewmode)
        {
            //*******************************************************
            if (!_Dispatcher.CheckAccess())
            {
                // Called from another thread, the method queues a copy of itself with BeginInvoke
                // and returns at once without waiting. The queued call then passes CheckAccess and
                // raises the event on the owning thread. No event is raised if there are no
                // subscribers.
                _Dispatcher.BeginInvoke(new Action(() => SetViewMode(viewmode)));
            }
            else
            {

                if (ViewModeEvent != null)
                {
                    ViewModeEvent(viewmode);
                }
            }
            //*******************************************************
        }

        [ComVisible(true)]
        public void PressButton(long id, bool enable)
        {

            //*************************************************
            if (!_Dispatcher.CheckAccess())
            {
                // The same queue-and-reenter pattern as SetViewMode. Because BeginInvoke is
                // asynchronous, calls made from other threads are applied later, in the order they
                // were queued.
                _Dispatcher.BeginInvoke(new Action(() => PressButton(id, enable)));
            }
            else
            {
                if (PressButtonEvent != null)
                {
                    PressButtonEvent(id, enable);
                }
            }
            //*************************************************
        }

        [ComVisible(true)]
        public void DefaultToolbarSize(long size)
        {
            // A size given from a foreign thread reaches ToolbarSizeEvent only once the dispatcher
            // processes the queued call.
            if (!_Dispatcher.CheckAccess())
            {
                _Dispatcher.BeginInvoke(new Action(() => DefaultToolbarSize(size)));
            }
            else
            {
                if (ToolbarSizeEvent != null)
                {
                    ToolbarSizeEvent(size);
                }
            }
        }

        [ComVisible(true)]
        public void ShowButton(long id, bool isEnable)
        {
            if (!_Dispatcher.CheckAccess())
            {
                // Deferred in the same way as the other inbound methods. The isEnable flag is
                // passed unchanged to ShowButtonEvent subscribers.
                _Dispatcher.BeginInvoke(new Action(() => ShowButton(id, isEnable)));
            }
            else
            {
                if (ShowButtonEvent != null)
                {
                    ShowButtonEvent(id, isEnable);
                }
            }
        }

        [ComVisible(true)]
        public void EnableButton(long id, bool isEnable)
        {
            if (!_Dispatcher.CheckAccess())
            {
                _Dispatcher.BeginInvoke(new Action(() => EnableButton(id, isEnable)));
            }
            else
            {
                if (EnableButtonEvent != null)
                {
                    EnableButtonEvent(id, isEnable);
                }
            }
        }

        [ComVisible(true)]
        public void PressEnableButton(long id, bool isEnable, bool isPress)
        {
            // Both flags travel together in a single event, so subscribers see the enable state
            // and the press state applied at the same moment.
            if (!_Dispatcher.CheckAccess())
            {
                _Dispatcher.BeginInvoke(new Action(() => PressEnableButton(id, isEnable, isPress)));
            }
            else
            {
                if (PressEnableButtonEvent != null)
                {
                    PressEnableButtonEvent(id, isEnable, isPress);
                }
            }
        }

        /// <summary>
        /// Unlike the inbound methods, this has no dispatcher check and no exception handling.
        /// Handlers run on the calling thread, and their exceptions propagate back to the caller.
        /// </summary>
        [ComVisible(false)]
        public void SetMode(long id)
        {
            if (ModeChanged != null)
            {
                ModeChanged(id);
            }
        }

        [ComVisible(false)]
        public void SetToolbarSize(long id)
        {
            if (ToolbarSizeChanged != null)
            {
                ToolbarSizeChanged(id);
            }
        }

       


       
        /// Required designer variable.
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
        #endregion

    }
}
