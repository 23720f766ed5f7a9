using System.Runtime.InteropServices;

namespace Rad.DotNetCtrls
{
    /// <summary>
    /// COM-creatable user record (the radiologist sending a report) with late-bound dispatch.
    /// </summary>
    [Guid("16AC1366-2F3B-47FD-A168-CD46BDBE91E7")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(IRadUser))]
    public class RadUser : IRadUser
    {
        public string DUZ { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string VIXSiteId { get; set; }
        public string SiteName { get; set; }
    }
}
