/*
 * Base record for every statistic, holding what each record shares: user and session ids, client
 * details and active experiments. ClientInformation and its parts describe the client; all of them
 * are init-only records, filled with with as in the example.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DeepL.Utilities.ABExperimentation;
using DeepL.Utilities.Geometry;

namespace DeepL.Models.Statistics
{
    public abstract record Statistic
    {
        public Guid UserId { get; init; }
        public Guid SessionId { get; init; }
        public ClientInformation ClientInformation { get; init; }
        /// <summary>
        /// Defaults to an empty array, so a statistic built without experiments yields none rather
        /// than null.
        /// </summary>
        public IReadOnlyList<Experiment> ActiveExperiments { get; init; } = Array.Empty<Experiment>();
    }

    public sealed record ClientInformation
    {
        public CultureInfo InterfaceLanguage { get; init; }
        public UserUiTheme UserUiTheme { get; init; }
        public VersionInformation VersionInformation { get; init; }
        public ResolutionInformation ResolutionInformation { get; init; }
        public SettingsInformation SettingsInformation { get; init; }
        public UserInformation UserInformation { get; init; }
    }

    public enum UserUiTheme
    {
        Default,
        Dark,
    }

    public sealed record UserInformation(bool IsProUser, bool IsSsoUser);

    /// <summary>
    /// The mapper tests show UseQuicky arriving as UseInstantViewer on the record.
    /// </summary>
    public sealed record SettingsInformation(bool UseDefaultShortcut, bool ShortcutDeactivated, bool UseProxy, bool UseQuicky, bool UseCaptureScreen);

    /// <summary>
    /// A null WindowInfo maps to an empty Size message, per the mapper tests.
    /// </summary>
    public sealed record ResolutionInformation(Size ScreenInfo, Size WindowInfo);

    public sealed record VersionInformation
    {
        public enum InstallerVersion
        {
            Desktop,
            Standalone,
        }

        public Version AppVersion { get; init; }
        public string AppSemanticVersion { get; init; }
        public string OSVersion { get; init; }
        public Version EnvironmentVersion { get; init; }
        public Version CoreAppVersion { get; init; }
        public Version CoreDesktopVersion { get; init; }
        public Version CoreRegistryVersion { get; init; }
        public bool? IsApp64Bit { get; init; }
        public bool? IsOs64Bit { get; init; }
        public InstallerVersion Installer { get; init; }
    }
}
