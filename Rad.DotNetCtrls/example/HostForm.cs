using System;
using System.IO;
using System.Windows.Forms;
using Rad.DotNetCtrls.View;

namespace Rad.DotNetCtrls.Example
{
    /// <summary>
    /// Creates the main toolbar, a stack toolbar and the dynamic query dialog, calls their COM
    /// methods as the native host does and lists the events they raise.
    /// </summary>
    internal class HostForm : Form
    {
        private readonly AxRadMainToolbar mainToolbar = new AxRadMainToolbar();
        private readonly AxRadStackToolbar stackToolbar = new AxRadStackToolbar();
        private readonly AxRadDynamicQuery dynamicQuery = new AxRadDynamicQuery();
        private readonly ListBox events = new ListBox();

        public HostForm()
        {
            Text = "Rad.DotNetCtrls example host";
            Width = 1200;
            Height = 700;
            mainToolbar.Dock = DockStyle.Top;
            mainToolbar.Height = 50;
            stackToolbar.Dock = DockStyle.Top;
            stackToolbar.Height = 50;
            dynamicQuery.Dock = DockStyle.Fill;
            events.Dock = DockStyle.Right;
            events.Width = 350;
            Controls.Add(dynamicQuery);
            Controls.Add(events);
            Controls.Add(stackToolbar);
            Controls.Add(mainToolbar);

            // Main toolbar: the host echoes each chosen tool back as pressed.
            mainToolbar.ModeChanged += id => { Log("ModeChanged " + id); mainToolbar.PressButton(id, true); };
            mainToolbar.ToolbarSizeChanged += id => Log("ToolbarSizeChanged " + id);

            // Stack toolbar of one image pane.
            stackToolbar.StackModeChangeEvent += id => Log("StackModeChangeEvent " + id);
            stackToolbar.ToolMenuEvent += id => Log("ToolMenuEvent " + id);
            stackToolbar.SizeChangedEvent += (mainbar, stackbar, toolbar, size) => Log("SizeChangedEvent " + mainbar + " " + stackbar + " " + toolbar + " " + size);
            stackToolbar.DragandDropEvent += id => Log("DragandDropEvent " + id);

            // Dynamic query: GET gives the prompts again, RUN and CLEAR are accepted.
            string prompts = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QueryPrompts.xml"));
            dynamicQuery.Query += (QUERY_TXID txId, object input, out string response) =>
            {
                Log("Query " + txId + " " + (input is string[] ? string.Join(" ", (string[])input) : ""));
                response = txId == QUERY_TXID.GET ? prompts : "1^0~";
            };
            dynamicQuery.Close += reqId => { Log("Close " + reqId); dynamicQuery.Visible = false; };
            dynamicQuery.QueryPrompts = prompts;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The toolbars' calls come once their views have loaded: the views' Loaded handlers
            // would undo some of them.
            mainToolbar.SetViewMode("VIEWMODE_PATIENT");
            mainToolbar.DefaultToolbarSize(1);
            mainToolbar.EnableButton(136, true);
            mainToolbar.ShowButton(139, true);
            mainToolbar.PressEnableButton(136, true, true);
            mainToolbar.PressButton(116, true);

            stackToolbar.ReplaceStackBar(2);
            stackToolbar.SetCaption("PATIENT,TEST  CHEST 2 VIEWS");
            stackToolbar.SetStackCount(10);
            stackToolbar.DisplayStackControls((long)ImageType.ULTRA_SOUND);
            stackToolbar.SetImagePos(1);
            stackToolbar.SwapButton((long)StackToolbarButtonID.SB_CINE_ON);
            stackToolbar.SetToolbarSize("ToolBarName.TBN_StackBar", "Medium");
            stackToolbar.Focused(true);
        }

        private void Log(string text)
        {
            events.Items.Add(text);
        }
    }
}
