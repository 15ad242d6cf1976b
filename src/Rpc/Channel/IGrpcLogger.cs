/*
 * Adapts gRPC Core's logger interface to the project ILogger; GrpcClientBase installs it with
 * GrpcEnvironment.SetLogger before it makes a channel. Format overloads run string.Format first,
 * and every message goes in as the value of a single {Message} template property, prefixed with
 * gRPC.
 */
using System;
using DeepL.Utilities.Logging;

namespace DeepL.Rpc.Channel
{
    /// <summary>
    /// Where gRPC's own log goes.
    /// </summary>
    public interface IGrpcLogger : Grpc.Core.Logging.ILogger
    {
    }

    public sealed class GrpcLogger : IGrpcLogger
    {
        private readonly ILogger logger;

        public GrpcLogger(ILogger logger) => this.logger = logger;

        /// <summary>
        /// Returns itself, so gRPC's per-type loggers all write through this one instance with no
        /// type name attached.
        /// </summary>
        public Grpc.Core.Logging.ILogger ForType<T>() => this;

        public void Debug(string message) => Write(Severity.Debug, message);

        public void Debug(string format, params object[] formatArgs) => Write(Severity.Debug, string.Format(format, formatArgs));

        public void Info(string message) => Write(Severity.Information, message);

        public void Info(string format, params object[] formatArgs) => Write(Severity.Information, string.Format(format, formatArgs));

        public void Warning(string message) => Write(Severity.Warning, message);

        public void Warning(string format, params object[] formatArgs) => Write(Severity.Warning, string.Format(format, formatArgs));

        public void Warning(Exception exception, string message) => Write(Severity.Warning, message, exception);

        public void Error(string message) => Write(Severity.Error, message);

        public void Error(string format, params object[] formatArgs) => Write(Severity.Error, string.Format(format, formatArgs));

        public void Error(Exception exception, string message) => Write(Severity.Error, message, exception);

        private void Write(Severity severity, string message, Exception exception = null)
        {
            if (exception == null)
            {
                // Passing the text as a property value keeps braces in gRPC messages from being
                // read as template holes.
                logger.Log(severity, "gRPC: {Message}", message);
            }
            else
            {
                // The exception goes in as a second template value, not as a separate exception
                // argument.
                logger.Log(severity, "gRPC: {Message}: {Exception}", message, exception);
            }
        }
    }
}
