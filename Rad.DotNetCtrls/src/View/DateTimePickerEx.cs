using System.Windows.Controls;

namespace Rad.DotNetCtrls.View
{
    /// <summary>
    /// DatePicker of the date prompts. SetFocus moves the keyboard focus into its text box, since
    /// focusing the picker itself leaves the caret nowhere.
    /// </summary>
    public class DateTimePickerEx : DatePicker
    {
        public void SetFocus()
        {
            ApplyTemplate();
            (Template.FindName("PART_TextBox", this) as TextBox)?.Focus();
        }
    }
}
