/*
 * Rebuilds the log4net root so that it holds a single appender: either a size-rolling UTF-8 file
 * appender or a forwarding appender that drops events. Both configure methods clear the existing
 * appenders before adding the new one and open the root level to All. Each call therefore replaces
 * the previous setup for every logger in the repository.
 */
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System.Text;

namespace Lordalix.Logging
{
    internal class LoggerClass
    {
        public static void ConfigureFileAppender(string logFile, log4net.Core.Level level)
        {
           
            // The threshold set on the appender is what filters messages, because the root level
            // below is opened to All. Earlier appenders are removed (and closed) first.
            ((Hierarchy)LogManager.GetRepository()).Root.RemoveAllAppenders();
            log4net.Config.BasicConfigurator.Configure(GetFileAppender(logFile, level));
            // get log repository and then root and then set level
            ((Hierarchy)LogManager.GetRepository()).Root.Level = log4net.Core.Level.All;
        }

       
        public static void ConfigureNullAppender()
        {
            ((Hierarchy)LogManager.GetRepository()).Root.RemoveAllAppenders();
            // This forwarding appender has nothing attached to it, so the events it receives are
            // passed nowhere.
            log4net.Config.BasicConfigurator.Configure(GetNullAppender());
            // get log repository and then root and then set level
            ((Hierarchy)LogManager.GetRepository()).Root.Level = log4net.Core.Level.All;
        }

        private static log4net.Appender.IAppender GetFileAppender(string logFile, log4net.Core.Level level)
        {
            PatternLayout patternLayout = new PatternLayout("%date [%level] - %message%newline");
            patternLayout.ActivateOptions();

            RollingFileAppender fileAppender = new RollingFileAppender();
            fileAppender.File = logFile;
            fileAppender.Encoding = Encoding.UTF8;
            fileAppender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size;
            // The file rolls over once it reaches 10 * 1024 * 1024 = 10,485,760 bytes, and
            // StaticLogFileName keeps the active file under the given name.
            fileAppender.MaxFileSize = 10*1024*1024;
            fileAppender.StaticLogFileName = true;
            fileAppender.AppendToFile = true;

            fileAppender.Threshold = level;

            fileAppender.Layout = patternLayout;
            // MinimalLock holds the file open only during each write, so other processes can open
            // it between writes.
            fileAppender.LockingModel = new FileAppender.MinimalLock();
            fileAppender.ActivateOptions();

            return fileAppender;
        }

        private static log4net.Appender.IAppender GetNullAppender()
        {
            PatternLayout patternLayout = new PatternLayout("%date [%level] - %message%newline");
            patternLayout.ActivateOptions();
            ForwardingAppender appender = new ForwardingAppender();
            appender.Layout = patternLayout;
            appender.ActivateOptions();
            return appender;

        }
    }
}
