/*
 * Defines severities and a template logger. Debug, Warning and Error are default interface methods
 * that forward to Log, so implementers supply Log alone.
 */
namespace DeepL.Utilities.Logging
{
    public enum Severity
    {
        Debug,
        Information,
        Warning,
        Error,
    }

    /// <summary>
    /// Logs with message templates: each {Name} takes the next value.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// There is no Information helper, so callers pass Severity.Information to Log directly.
        /// The helpers are reachable only through an ILogger-typed reference.
        /// </summary>
        void Log(Severity severity, string messageTemplate, params object[] propertyValues);

        void Debug(string messageTemplate, params object[] propertyValues) => Log(Severity.Debug, messageTemplate, propertyValues);

        void Warning(string messageTemplate, params object[] propertyValues) => Log(Severity.Warning, messageTemplate, propertyValues);

        void Error(string messageTemplate, params object[] propertyValues) => Log(Severity.Error, messageTemplate, propertyValues);
    }
}
