/*
 * Wraps a header prompt's view model so that its Header text becomes the item's string form, or
 * empty text when Context is unset.
 */
using GalaSoft.MvvmLight;

namespace Rad.DotNetCtrls.ViewModel
{
    public class PromptHeaderBaseViewModel : ViewModelBase
    {
        public PromptHeaderViewModel Context { get; set; }

        public override string ToString()
        {
            if (Context != null)
            {
                return Context.Header;
            }
            return string.Empty;
        }
    }
}
