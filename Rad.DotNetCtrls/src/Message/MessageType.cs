/*
 * Lists three criteria message kinds with implicit values 0, 1 and 2.
 */
namespace Rad.DotNetCtrls.Message
{
    public enum MessageType
    {
        RemoveCriteria,
        DefaultCriteria,
        SelectedCriteria
    }
}
