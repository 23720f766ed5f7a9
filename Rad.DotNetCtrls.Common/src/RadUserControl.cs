using System.Windows.Forms;

namespace Rad.DotNetCtrls.Common
{
    /// <summary>
    /// Base of the COM/ActiveX controls: a WinForms UserControl that can set up logging from a
    /// configuration file lying beside the assembly.
    /// </summary>
    public class RadUserControl : UserControl
    {
        public RadUserControl()
        {
        }

        public RadUserControl(string configFile)
        {
            LogUtil.Init(configFile);
        }
    }
}
