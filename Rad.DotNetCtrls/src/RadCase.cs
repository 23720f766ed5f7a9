/*
 * A COM-visible, late-bound data object for IRadCase that holds four read-write strings: Id, CPT,
 * Procedure and ExamPtr. It does no validation, and each property stays null until assigned.
 */
using System.Runtime.InteropServices;

namespace Rad.DotNetCtrls
{
    [Guid("1299BEAC-0389-486C-97CF-F5945510F005")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(IRadCase))]
    public class RadCase : IRadCase
    {
        public string Id
        {
            get;
            set;
        }

        public string CPT
        {
            get;
            set;
        }

        public string Procedure
        {
            get;
            set;
        }

        public string ExamPtr
        {
            get;
            set;
        }
    }
}
