using System.Runtime.InteropServices;

namespace Rad.DotNetCtrls
{
    /// <summary>
    /// COM-creatable outcome of RadHL7Message.Send: Success, and the error text otherwise.
    /// </summary>
    [Guid("6728E0E5-44E7-43AE-8200-329A4C73FA7E")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(IRadHL7Result))]
    public class RadHL7Result : IRadHL7Result
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
