using System.CodeDom.Compiler;
using System.ComponentModel;
using Microsoft.VisualBasic.ApplicationServices;

namespace PrinterSensor
{
    /// <summary>
    /// The program's My.Application: gives the command-line arguments.
    /// </summary>
    [GeneratedCode("MyTemplate", "11.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class MyApplication : ConsoleApplicationBase
    {
    }
}
