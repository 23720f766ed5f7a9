using System.Runtime.InteropServices;

namespace Rad.DotNetCtrls
{
    /// <summary>
    /// COM-creatable report record: report text, impression, diagnostic codes and status.
    /// </summary>
    [Guid("A4B781E9-54E7-40E0-9384-8A3752C2A973")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(IRadReport))]
    public class RadReport : IRadReport
    {
        public string Report { get; set; }
        public string Impression { get; set; }
        public string[] DiagnosticCode { get; set; }
        public string Status { get; set; }
        public bool IsDevlopment { get; set; }
    }
}
