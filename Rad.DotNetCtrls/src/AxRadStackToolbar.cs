/*
 * Hosts a WPF StackToolbarView inside a COM-visible Windows Forms control. Most COM methods
 * forward straight to the view on the calling thread. SetToolbarSize is the exception: it moves
 * onto the creating thread's dispatcher and turns a toolbar name and a size label into a pixel
 * height. Initialize gives the view a reference to this control. The methods that are not
 * forwarders (SetStackMode, UpdateToolbarSize, DisplayToolMenu and DragandDrop) raise the outgoing
 * events, and UpdateToolbarSize also resizes the control for the screen DPI.
 */
using NLog;
using Rad.DotNetCtrls.Common;
using Rad.DotNetCtrls.View;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using static Rad.DotNetCtrls.View.StackToolbarView;

namespace Rad.DotNetCtrls
{
    [Guid("156AA411-75BF-3CE9-8CE8-147BBB553FB5")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IStackExternalControls))]
    [ComSourceInterfaces(typeof(IStackExternalControlsEvents))]
    public class AxRadStackToolbar : RadUserControl, IStackExternalControls
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #region WinApi
        /// <summary>
        /// This is the GDI device-capability index for horizontal logical pixels per inch, which
        /// GetExternalToolbarSize passes to GetDeviceCaps.
        /// </summary>
        const int LOGPIXELSX = 88;
        const int LOGPIXELSY = 90;

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();

        #endregion
        public event SizeChangedEventHandler SizeChangedEvent;
        public event StackModeChangeEventHandler StackModeChangeEvent;
        public event ToolMenuEventHandler ToolMenuEvent;
        public event DragandDropEventHandler DragandDropEvent;

        [ComVisible(false)]
        public delegate void SizeChangedEventHandler(string mainbarSize, string stackbarSize, string toolbarName, string sizeName);
        [ComVisible(false)]
        public delegate void StackModeChangeEventHandler(long id);
        [ComVisible(false)]
        public delegate void ToolMenuEventHandler(long id);
        [ComVisible(false)]
        public delegate void DragandDropEventHandler(long buttonID);

        StackToolbarView wpfUserCtrl;
        private ElementHost ctrlHost = new ElementHost();

        /// <summary>
        /// This is assigned in the constructor after Initialize runs, so it is the dispatcher of
        /// the constructing thread. Only SetToolbarSize uses it.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _Dispatcher;

        public AxRadStackToolbar() : base("Rad.DotNetCtrls.config")
        {
            InitializeComponent();
            Initialize();
            _Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            SetProcessDPIAware();
        }

        #region Interface Methods

        [ComVisible(true)]
        public void ReplaceStackBar(long bReplace)
        {
            // Like the other forwarders, this runs on the COM caller's thread with no dispatcher
            // check. A failure inside the view propagates to the caller.
            wpfUserCtrl.ReplaceStackBar(bReplace);
        }

        [ComVisible(true)]
        public void SetCaption([MarshalAs(UnmanagedType.BStr)] string value)
        {
            wpfUserCtrl.SetCaption(value);
        }

        [ComVisible(true)]
        public void SetStackCount(long count)
        {
            wpfUserCtrl.SetStackCount(count);
        }

        [ComVisible(true)]
        public void SetEcgPageCount(long curPage, long pageCount)
        {
            wpfUserCtrl.SetEcgPageCount(curPage, pageCount);
        }

        [ComVisible(true)]
        public void SetEcgGridTypeChanged(long gridType)
        {
            wpfUserCtrl.SetEcgGridTypeChanged(gridType);
        }

        [ComVisible(true)]
        public void SetEcgFileTypeChanged(long fileType)
        {
            wpfUserCtrl.SetEcgFileTypeChanged(fileType);
        }

        [ComVisible(true)]
        public void SetEcgGridColorChanged(long gridColor)
        {
            wpfUserCtrl.SetEcgGridColorChanged(gridColor);
        }

        [ComVisible(true)]
        public void SetToolbarSize([MarshalAs(UnmanagedType.BStr)] string toolbarName, [MarshalAs(UnmanagedType.BStr)] string size)
        {
            if (!_Dispatcher.CheckAccess())
            {
                // Calls from another thread are queued and return immediately, and the resize
                // happens later on the owning thread.
                _Dispatcher.BeginInvoke(new Action(() => SetToolbarSize(toolbarName, size)));
            }
            else
            {
                // Any name other than the three listed, including null, leaves this default, so
                // the main bar is resized.
                ToolBarName toolBarNameInstance = ToolBarName.TBN_MainBar;

                switch (toolbarName)
                {
                    case "ToolBarName.TBN_MainBar":
                        toolBarNameInstance = ToolBarName.TBN_MainBar;
                        break;

                    case "ToolBarName.TBN_StackBar":
                        toolBarNameInstance = ToolBarName.TBN_StackBar;
                        break;

                    case "ToolBarName.TBN_ECGToolBar":
                        toolBarNameInstance = ToolBarName.TBN_ECGToolBar;
                        break;
                }

                if (toolBarNameInstance != ToolBarName.TBN_MainBar)
                {
                    // Both stack and ECG names are replaced by whichever bar is currently shown.
                    // For example, "ToolBarName.TBN_ECGToolBar" resizes the stack bar when
                    // StackToolBar is visible, and resizes the ECG bar otherwise.
                    toolBarNameInstance = (wpfUserCtrl.StackToolBar.Visibility == Visibility.Visible) ? ToolBarName.TBN_StackBar : ToolBarName.TBN_ECGToolBar;
                }

                // Label matching is exact and case-sensitive: Small is 25, Medium 35, Large 45 and
                // Extra Large 55. An unmatched label such as "small" changes nothing.
                switch (size)
                {
                    case "Small":
                        wpfUserCtrl.UpdateToolBarSize(25, toolBarNameInstance, "Small");
                        break;

                    case "Medium":
                        wpfUserCtrl.UpdateToolBarSize(35, toolBarNameInstance, "Medium");
                        break;

                    case "Large":
                        wpfUserCtrl.UpdateToolBarSize(45, toolBarNameInstance, "Large");
                        break;

                    case "Extra Large":
                        wpfUserCtrl.UpdateToolBarSize(55, toolBarNameInstance, "Extra Large");
                        break;

                }
            }
        }

        [ComVisible(true)]
        public void DisplayStackControls(long controlType)
        {
            wpfUserCtrl.DisplayStackControls(controlType);
        }

        [ComVisible(true)]
        public void SwapButton(long buttonID)
        {
            wpfUserCtrl.SwapButton(buttonID);
        }

        [ComVisible(true)]
        public void SetImagePos(long imagePos)
        {
            wpfUserCtrl.SetImagePos(imagePos);
        }

        [ComVisible(true)]
        public void Focused(bool value)
        {
            wpfUserCtrl.Focused(value);
        }

        [ComVisible(false)]
        public void SetStackMode(long id)
        {
            try
            {
                if (StackModeChangeEvent != null)
                {
                    StackModeChangeEvent(id);
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error("SetStackMode exception => " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the control height from the two bar sizes and then tells subscribers the new sizes.
        /// Any exception, including one thrown by a handler, is logged and swallowed.
        /// </summary>
        public void UpdateToolbarSize(long mainbarSize, long stackbarSize, string toolbarName, string sizeName)
        {
            try
            {
                // The long sum is cast to int before scaling. For example, a main bar of 35 and a
                // stack bar of 25 give a height of 60, which at 144 dpi becomes 90 on the next
                // line.
                Height = (int)(mainbarSize + stackbarSize);
                Height = GetExternalToolbarSize(Height);

                if (SizeChangedEvent != null)
                {
                    SizeChangedEvent(mainbarSize.ToString(), stackbarSize.ToString(), toolbarName, sizeName);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateToolbarSize exception => " + ex.Message);
            }
        }

        [ComVisible(false)]
        public void DisplayToolMenu(long id)
        {
            try
            {
                // Handler exceptions are logged and swallowed; DragandDrop swallows them without
                // logging.
                if (ToolMenuEvent != null)
                {
                    ToolMenuEvent(id);
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error("DisplayToolMenu exception => " + ex.Message);
            }
        }
        [ComVisible(false)]
        public void DragandDrop(long id)
        {
            try
            {
                if (DragandDropEvent != null)
                {
                    DragandDropEvent(id);
                }
            }
            catch (System.Exception)
            {
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Exceptions are swallowed without logging, and the constructor ignores the result.
        /// </summary>
        bool Initialize()
        {
            try
            {
                wpfUserCtrl = new StackToolbarView();
                ctrlHost.Dock = DockStyle.Fill;
                ctrlHost.Child = wpfUserCtrl;
                ctrlHost.AutoSize = false;
                this.Controls.Add(ctrlHost);
                wpfUserCtrl.InitializeComponent();
                // The back-reference is set only after the view's InitializeComponent completes.
                wpfUserCtrl.axRadStackToolbar = this;
                _logger.Info("Initialized the stack toolbar");
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Reads the screen's horizontal DPI from a screen device context and releases the context
        /// before scaling. The result is relative to 96 dpi and truncated toward zero: at 120 dpi,
        /// 60 becomes 75 and 35 becomes 43.
        /// </summary>
        public int GetExternalToolbarSize(int aSize)
        {
            IntPtr screenDC = GetDC(IntPtr.Zero);
            var dpi = GetDeviceCaps(screenDC, LOGPIXELSX);
            ReleaseDC(IntPtr.Zero, screenDC);

            // At exactly 96 dpi the size is returned unchanged, which skips the floating-point
            // round trip.
            if (dpi == 96)
            {
                return aSize;
            }

            double scale = dpi / 96.0;
            return (int)(aSize * scale);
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

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Creates the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
        #endregion

        #endregion
    }
}
