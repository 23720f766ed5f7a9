using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace PrinterSensor
{
    [GeneratedCode("MyTemplate", "11.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class ComputerDeviceHost : Microsoft.VisualBasic.Devices.Computer
    {
        [DebuggerHidden]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ComputerDeviceHost()
        {
        }
    }
}
