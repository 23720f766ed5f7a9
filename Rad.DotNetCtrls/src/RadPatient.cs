/*
 * Holds the patient's identifiers for COM callers; RadHL7Message copies DFN to PID-3, Name
 * (FAMILY,GIVEN) to PID-5 and SSN to PID-19, escaping each.
 */
using System.Runtime.InteropServices;

namespace Rad.DotNetCtrls
{
    /// <summary>
    /// COM-creatable patient record with late-bound dispatch.
    /// </summary>
    [Guid("96298991-247F-4CB2-B15B-9380C16E31AD")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(IRadPatient))]
    public class RadPatient : IRadPatient
    {
        public string DFN { get; set; }
        public string Name { get; set; }
        public string SSN { get; set; }
    }
}
