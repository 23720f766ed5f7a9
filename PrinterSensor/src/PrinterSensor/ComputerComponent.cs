/*
 * A Microsoft.VisualBasic Computer object with no added members; MyProject.Computer creates one
 * lazily per context through its InstanceHolder and returns it.
 */
namespace PrinterSensor
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "11.0.0.0"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class ComputerComponent : global::Microsoft.VisualBasic.Devices.Computer
    {
        [global::System.Diagnostics.DebuggerHidden, global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public ComputerComponent() : base()
        {
        }
    }
}
