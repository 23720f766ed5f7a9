using System.Windows.Forms.Integration;

namespace Rad.DotNetCtrls.Common
{
    /// <summary>
    /// The WinForms host of a control's WPF view.
    /// </summary>
    public class RadElementHost : ElementHost
    {
    }
}
