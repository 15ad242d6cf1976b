/*
 * Clock abstraction; GrpcClientBase adds its timeout to UtcNow to get call deadlines.
 */
using System;

namespace DeepL.Utilities
{
    public interface IDateTimeSource
    {
        DateTime UtcNow { get; }
    }

    public sealed class DateTimeSource : IDateTimeSource
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
