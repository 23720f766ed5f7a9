/*
 * Hosts a WPF DynamicQueryView inside a COM-visible Windows Forms control and passes the view
 * model's query and close requests out as .NET events. The constructor builds the view, subscribes
 * to its view model's CloseEvent and QueryEvent, and docks the view in an element host. Setting
 * QueryPrompts later pushes the prompt text into that same view model. A Query handler answers
 * through an out string, which is handed back to whatever raised QueryEvent.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Threading;
using Rad.DotNetCtrls.Common;
using Rad.DotNetCtrls.View;
using Rad.DotNetCtrls.ViewModel;

namespace Rad.DotNetCtrls
{
    [Guid("CFCB282B-80D9-4885-BEDC-A6F9A5213C6C")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IRadDynamicQuery))]
    [ComSourceInterfaces(typeof(IRadDynamicQueryEvents))]
    public class AxRadDynamicQuery : RadUserControl, IRadDynamicQuery
    {
        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();

        RadElementHost _elementHost = new RadElementHost();
        readonly Dispatcher _dispatcher;
        private DynamicQueryView _userCtrl;
        /// <summary>
        /// Starts empty, so assigning an empty string before any other value is treated as no
        /// change and never reaches the view.
        /// </summary>
        string queryPrompts = string.Empty;

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        [ComVisible(false)]
        public delegate void QueryHandler(QUERY_TXID txId, object input, out string response);
        public event QueryHandler Query;

        [ComVisible(false)]
        public delegate void CloseEventHandler(QUERY_REQID reqId);
        public event CloseEventHandler Close;
        #region Constructors

        public AxRadDynamicQuery() : base("Rad.DotNetCtrls.config")
        {
            InitializeComponent();
            Initialize();
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // This marks the whole process as DPI aware, not just this control, and it runs again
            // for every instance constructed.
            SetProcessDPIAware();
        }
        #endregion

        #region Interface Methods

        public string QueryPrompts
        {
            get { return queryPrompts; }
            set
            {
                // Refreshes only on a real change, so setting the same prompt string twice does
                // not redisplay it.
                if (queryPrompts != value)
                {
                    queryPrompts = value;
                    UpdateQueryPrompts();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any exception is logged and swallowed, and the constructor ignores the result. If the
        /// view model cast fails, the subscription line throws and the view is never added to
        /// Controls.
        /// </summary>
        private bool Initialize()
        {
            try
            {
                _userCtrl = new DynamicQueryView();
                (_userCtrl.DataContext as DynamicQueryViewModel).CloseEvent += new DynamicQueryViewModel.CloseEventHandler(AxRadDynamicQuery_CloseEvent);
                (_userCtrl.DataContext as DynamicQueryViewModel).QueryEvent += new DynamicQueryViewModel.QueryEventHandler(AxRadDynamicQuery_QueryEvent);
                _elementHost.Dock = DockStyle.Fill;
                _elementHost.Child = _userCtrl;
                _elementHost.AutoSize = false;
                Controls.Add(_elementHost);
                _userCtrl.InitializeComponent();
                _logger.Info("Initialized the dynamic query");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Initialize exception => " + ex.Message);
            }

            return false;
        }

        private bool UpdateQueryPrompts()
        {
            try
            {
                // This guard keeps a view left null by a failed Initialize from throwing here.
                // Errors raised inside DisplayPrompts are logged and not rethrown.
                if (_userCtrl != null && _userCtrl.DataContext != null)
                {
                    (_userCtrl.DataContext as DynamicQueryViewModel).DisplayPrompts(queryPrompts);
                }
                return false;
            }
            catch(Exception ex)
            {
                _logger.Error("UpdateQueryPrompts exception => " + ex.Message);
                return false;
            }
        }

        void AxRadDynamicQuery_QueryEvent(QUERY_TXID txID, object input, out string response)
        {
            // The out parameter must be assigned on every path, so with no Query subscriber the
            // caller gets an empty string.
            response = string.Empty;
            if (Query != null)
            {
                Query(txID, input, out response);
            }
        }

        void AxRadDynamicQuery_CloseEvent(QUERY_REQID reqId)
        {
            if (Close != null)
            {
                // Raised on the thread the view model used, with no marshalling.
                Close(reqId);
            }
        }
        #endregion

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

        /// <summary> 
        /// Required designer variable.
        /// </summary>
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
