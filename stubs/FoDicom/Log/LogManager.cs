// Replacement of fo-dicom (not served by NuGet): hands out the library's loggers from the implementation set by the
// host program; without one, messages are dropped.
namespace Dicom.Log
{
    public abstract class LogManager
    {
        private static LogManager _implementation = new NullLogManager();

        public static void SetImplementation(LogManager implementation)
        {
            _implementation = implementation ?? new NullLogManager();
        }

        public static Logger GetLogger(string name)
        {
            return _implementation.GetLoggerImpl(name);
        }

        protected abstract Logger GetLoggerImpl(string name);

        private sealed class NullLogManager : LogManager
        {
            protected override Logger GetLoggerImpl(string name)
            {
                return new NullLogger();
            }
        }

        private sealed class NullLogger : Logger
        {
            public override void Log(LogLevel level, string msg, params object[] args)
            {
            }
        }
    }
}
