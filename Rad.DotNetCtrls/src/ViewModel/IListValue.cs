/*
 * Contract for an item with a settable string Id and Value.
 */
namespace Rad.DotNetCtrls.ViewModel
{
    public interface IListValue
    {
        string Id { get; set; }
        string Value { get; set; }
    }
}
