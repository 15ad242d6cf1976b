/*
 * Passes each call straight to Serilog, turning Severity into LogEventLevel; the template and
 * values reach Serilog unchanged.
 */
using Serilog.Events;

namespace DeepL.Utilities.Logging
{
    public sealed class SerilogLogger : ILogger
    {
        private readonly Serilog.ILogger logger;

        public SerilogLogger(Serilog.ILogger logger) => this.logger = logger;

        public void Log(Severity severity, string messageTemplate, params object[] propertyValues)
        {
            // The discard arm makes Error, and any undefined Severity cast, log at Error level.
            var level = severity switch
            {
                Severity.Debug => LogEventLevel.Debug,
                Severity.Information => LogEventLevel.Information,
                Severity.Warning => LogEventLevel.Warning,
                _ => LogEventLevel.Error,
            };
            logger.Write(level, messageTemplate, propertyValues);
        }
    }
}
