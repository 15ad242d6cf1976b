// Plays the app's part: creates the statistic sender with the project's own classes, points it at
// the statistics server given as the argument (for instance http://127.0.0.1:5000), sends a few
// statistics and disposes the sender.
using System;
using System.Globalization;
using System.Threading;
using DeepL.Models.Routing;
using DeepL.Models.Statistics;
using DeepL.Models.Statistics.Domain;
using DeepL.Rpc.Channel;
using DeepL.Rpc.Statistics;
using DeepL.Utilities;
using DeepL.Utilities.ABExperimentation;
using DeepL.Utilities.Geometry;
using DeepL.Utilities.Logging;
using DeepL.Utilities.Scheduling;
using Grpc.Core;
using Serilog;

namespace SendStatistics
{
    internal static class Program
    {
        /// <summary>
        /// Needs the server URL as args[0]; without an argument the Routes line throws
        /// IndexOutOfRangeException before anything is sent.
        /// </summary>
        private static void Main(string[] args)
        {
            // Debug level lets the sender's debug messages, such as the channel creation, show.
            // Using var disposes the Serilog logger only after the sender is disposed at the end
            // of Main.
            using var serilog = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Console().CreateLogger();
            var logger = new SerilogLogger(serilog);
            // The metadata provider is wrapped in Lazy, so it is built on first use, and its
            // x-client header goes with every call. An http URL gives an insecure channel and
            // https a TLS one. The proxy initializer gets no URL, so no proxy is set.
            var sender = new StatisticSender(
                new DateTimeSource(),
                new Lazy<IMetadataProvider>(() => new MetadataProvider(new Metadata { { "x-client", "send-statistics-example" } })),
                new ChannelFactory(),
                new Router(new Routes(args[0])),
                new DedicatedThreadSchedulerFactory(),
                new GrpcProxyInitializer(),
                new GrpcLogger(logger),
                logger);

            // Every statistic below shares this one ClientInformation by reference. The flags mark
            // the user as pro but not SSO, with the default shortcut, Quicky and screen capture
            // on.
            var clientInformation = new ClientInformation
            {
                InterfaceLanguage = CultureInfo.GetCultureInfo("en-US"),
                UserUiTheme = UserUiTheme.Dark,
                VersionInformation = new VersionInformation
                {
                    AppVersion = new Version(3, 1, 4),
                    AppSemanticVersion = "3.1.4-beta",
                    OSVersion = Environment.OSVersion.VersionString,
                    EnvironmentVersion = Environment.Version,
                    IsApp64Bit = Environment.Is64BitProcess,
                    IsOs64Bit = Environment.Is64BitOperatingSystem,
                },
                ResolutionInformation = new ResolutionInformation(new Size(1920, 1080), new Size(800, 600)),
                SettingsInformation = new SettingsInformation(true, false, false, true, true),
                UserInformation = new UserInformation(true, false),
            };
            // The external payload's experiment 9 is merged after the experiment 7 added in the
            // loop, as the mapper tests show for repeated fields.
            Statistic[] statistics =
            {
                new AppStartedStatistic(),
                new OpenedStatistic(OpenMode.Default, "editor", TimeSpan.FromMilliseconds(420)),
                new DocumentTranslationStatistic(
                    DocumentTranslationStatisticKind.ClickDownloadTranslation,
                    new DocumentTranslationStatisticData { FileType = "docx", TargetLanguage = CultureInfo.GetCultureInfo("de"), FileSizeBytes = 20480, GlossaryChoice = DocumentTranslationGlossaryChoice.Custom }),
                new ExternalStatistic("""{"eventId": "EVENT_ID_COPY", "clientExperiments": [{"id": 9, "variant": 2}]}""", ViewOpenedKind.Quicky),
                // Carries no event id, so the server refuses it.
                new ExternalStatistic("{}", ViewOpenedKind.Info),
            };

            // Both ids are made once, so all five statistics report the same user and session.
            var userId = Guid.NewGuid();
            var sessionId = Guid.NewGuid();
            foreach (var statistic in statistics)
            {
                // The with expression copies each record and fills the common init properties, so
                // the array's own entries keep their defaults.
                sender.SendStatistic(statistic with
                {
                    UserId = userId,
                    SessionId = sessionId,
                    ClientInformation = clientInformation,
                    ActiveExperiments = new[] { new Experiment(7, ABVariant.B, 50) },
                });
            }

            // The sender reports nothing back to its caller; its replies show in the log meanwhile.
            Thread.Sleep(TimeSpan.FromSeconds(3));
            sender.Dispose();
        }
    }
}
