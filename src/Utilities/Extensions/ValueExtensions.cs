/*
 * Extension helpers that run an action only when a value is there: a non-null reference, a
 * nullable struct with a value, or a non-empty string. Also formats a Version as
 * major.minor.build.
 */
using System;

namespace DeepL.Utilities.Extensions
{
    public static class ValueExtensions
    {
        public static void Apply<T>(this T value, Action<T> action) where T : class
        {
            if (value != null)
            {
                action(value);
            }
        }

        public static void Apply<T>(this T? value, Action<T> action) where T : struct
        {
            if (value is { } v)
            {
                action(v);
            }
        }

        /// <summary>
        /// A string of spaces still counts as non-empty and runs the action.
        /// </summary>
        public static void ApplyNonEmpty(this string value, Action<string> action)
        {
            if (!string.IsNullOrEmpty(value))
            {
                action(value);
            }
        }

        /// <summary>
        /// Gives "major.minor.build"; an unset build counts as 0.
        /// </summary>
        public static string ToSemanticVersionString(this Version version) =>
            $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}";
    }
}
