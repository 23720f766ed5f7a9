// Replacement of Xceed's WPF toolkit WatermarkTextBox (the toolkit is not served by a registry),
// written from 022's callers: a TextBox whose selection (SelectionStart, SelectionLength,
// SelectedText) and Text the dynamic query's numeric prompts read while a key is typed.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
    }
}
