// Replacement of fo-dicom (not served by NuGet): severity of a log message.
namespace Dicom.Log
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
