/*
 * Configures log4net in code: a layout of date and message goes to a size-based rolling file
 * appender at the given path, which is attached to the root logger at Info level.
 */
using System.IO;

namespace KeepServicesAlive
{
    internal static class LoggerConfiguration
    {
        public static void Configure(string path)
        {
            var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();

            var patternLayout = new log4net.Layout.PatternLayout
            {
                ConversionPattern = "%date %message%newline"
            };
            patternLayout.ActivateOptions();

            var appender = new log4net.Appender.RollingFileAppender()
            {
                AppendToFile = true,
                File = path,
                Layout = patternLayout,
                MaxSizeRollBackups = 10,
                MaximumFileSize = "1MB",
                RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true,
            };
            // ActivateOptions applies the properties set above, so it runs after they are assigned
            // and before the appender is attached.
            appender.ActivateOptions();
            hierarchy.Root.AddAppender(appender);
            
            hierarchy.Root.Level = log4net.Core.Level.Info;
            // Setting Configured marks the repository as ready, so loggers begin writing.
            hierarchy.Configured = true;
        }
    }
}
