// Replacement of fo-dicom (not served by NuGet): a date/time range key for range matching (PS3.4 C.2.2.2.5).
using System;
using System.Globalization;

namespace Dicom
{
    public class DicomDateRange
    {
        public DicomDateRange(DateTime minimum, DateTime maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public DateTime Minimum { get; }

        public DateTime Maximum { get; }

        /// <summary>The range as a DA ("yyyyMMdd-yyyyMMdd") or TM ("HHmmss-HHmmss") value.</summary>
        internal string Format(string format)
        {
            return Minimum.ToString(format, CultureInfo.InvariantCulture) + "-" + Maximum.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
