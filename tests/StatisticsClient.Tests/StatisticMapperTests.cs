/*
 * Checks StatisticMapper, which turns a domain Statistic into a protobuf WindowsStatistic. The
 * common fields come from the user, session, client information and experiments. The event id,
 * page and event data come from the statistic's type and kind, undefined kinds fail, and an
 * ExternalStatistic's JSON payload is merged over the record. Whole messages are compared with
 * Assert.Equal, which relies on protobuf value equality, so every field the mapper sets must
 * appear in the expected message. Unqualified Size here is the protobuf message, and the domain
 * one is ModelSize.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DeepL.Models.Statistics;
using DeepL.Models.Statistics.Domain;
using DeepL.Pb.Analytics.Windows;
using DeepL.Rpc.Statistics;
using DeepL.Utilities.ABExperimentation;
using Xunit;
using ModelSize = DeepL.Utilities.Geometry.Size;

namespace StatisticsClient.Tests
{
    public sealed record UnmappedStatistic : Statistic;

    public class StatisticMapperTests
    {
        /// <summary>
        /// An empty ClientInformation with every property null or default, so the common client and
        /// user parts of the record stay unset.
        /// </summary>
        private static readonly ClientInformation noDetails = new();
        /// <summary>
        /// A language with a region, so the tests can tell where the mapper keeps de-DE, lowers it
        /// to de-de or cuts it to de.
        /// </summary>
        private static readonly CultureInfo german = CultureInfo.GetCultureInfo("de-DE");
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own mapper.
        /// </summary>
        private readonly StatisticMapper mapper = new();

        [Fact]
        public void MapsCommonPart()
        {
            var userId = Guid.NewGuid();
            var sessionId = Guid.NewGuid();
            var record = mapper.Map(new AppStartedStatistic
            {
                UserId = userId,
                SessionId = sessionId,
                ClientInformation = new ClientInformation
                {
                    InterfaceLanguage = german,
                    UserUiTheme = UserUiTheme.Dark,
                    VersionInformation = new VersionInformation
                    {
                        AppVersion = new Version(2, 5, 1, 7),
                        AppSemanticVersion = "2.5.1-rc",
                        OSVersion = "10.0.22631",
                        EnvironmentVersion = new Version(8, 0, 4, 1),
                        CoreAppVersion = new Version(1, 2),
                        CoreDesktopVersion = new Version(3, 4, 5),
                        CoreRegistryVersion = new Version(6, 7, 8),
                        IsApp64Bit = true,
                        IsOs64Bit = false,
                        Installer = VersionInformation.InstallerVersion.Standalone,
                    },
                    ResolutionInformation = new ResolutionInformation(new ModelSize(2560, 1440), null),
                    SettingsInformation = new SettingsInformation(true, false, true, true, false),
                    UserInformation = new UserInformation(false, true),
                },
                ActiveExperiments = new[] { new Experiment(4, ABVariant.B, 30), new Experiment(5, ABVariant.A, 70) },
            });

            var expected = new WindowsStatistic
            {
                InstanceId = userId.ToString(),
                SessionId = sessionId.ToString(),
                EventId = EventID.AppStart,
                UserInfos = new UserInfos { SsoUser = true },
                ClientExperiments =
                {
                    new ExperimentInfos { Id = 4, Variant = 2, Breakout = 30 },
                    new ExperimentInfos { Id = 5, Variant = 1, Breakout = 70 },
                },
                ClientInfos = new ClientInfos
                {
                    InterfaceLanguage = "de-DE",
                    UiTheme = UiTheme.Dark,
                    AppVersion = "2.5.1.7",
                    AppFullVersion = "2.5.1-rc",
                    AppBuild = "2.5.1.7",
                    OsVersion = "10.0.22631",
                    EnvironmentVersion = "8.0.4",
                    CoreAppVersion = "1.2.0",
                    CoreDesktopVersion = "3.4.5",
                    CoreRegisteredVersion = "6.7.8",
                    IsApp64Bit = true,
                    Installer = Installer.Standalone,
                    ResolutionInfos = new ResolutionInfos { ScreenSize = new Size { Width = 2560, Height = 1440 }, WindowSize = new Size() },
                    SettingsInfos = new SettingsInfos { UseDefaultShortcut = true, UseProxy = true, UseInstantViewer = true },
                },
            };
            // The expected message names no false flags, so IsOs64Bit false and IsProUser false
            // must come out equal to unset fields.
            Assert.Equal(expected, record);
        }

        [Fact]
        public void MissingDetailsLeaveCommonFieldsUnset()
        {
            // The theme needs a language, AppBuild a version, and only view-tracking statistics have a page.
            var record = mapper.Map(new AppStartedStatistic { ClientInformation = new ClientInformation { UserUiTheme = UserUiTheme.Dark } });

            // Comparing with new ClientInfos() checks that no field at all is set, not only the
            // theme.
            Assert.Equal(new ClientInfos(), record.ClientInfos);
            Assert.Equal(new UserInfos(), record.UserInfos);
            Assert.Equal(PageID.Undefined, record.PageId);
            // The same empty client details on a view-tracking statistic do give a page, taken
            // from its ViewOpenedKind.
            Assert.Equal(PageID.Settings, mapper.Map(new ViewOpenedStatistic(ViewOpenedKind.Settings) { ClientInformation = noDetails }).PageId);
        }

        /// <summary>
        /// Each row pairs a statistic with the record expected for it. A shortcut time of 1234.6 ms
        /// becomes 1235, rounded rather than cut. A null process and a zero time leave OpenedData
        /// with only From. An empty FileType and a blank DetailedErrorCode give an empty
        /// DocumentTranslationData.
        /// </summary>
        public static TheoryData<Statistic, WindowsStatistic> Events => new()
        {
            { new ClosedStatistic("notepad"), new() { EventId = EventID.Closed, ClosedFastData = new() { Process = "notepad" } } },
            { new OpenedStatistic(OpenMode.XmlExToTray, "word", TimeSpan.FromMilliseconds(1234.6)), new() { EventId = EventID.OpenedFast, OpenedData = new() { From = OpenedEventFrom.Xmlex, Process = "word", ShortcutTime = 1235 } } },
            { new OpenedStatistic(OpenMode.Restore, null, TimeSpan.Zero), new() { EventId = EventID.OpenedFast, OpenedData = new() { From = OpenedEventFrom.Restore } } },
            {
                new DocumentTranslationStatistic(DocumentTranslationStatisticKind.ClickRetry, new()
                {
                    FileType = "pdf", TargetLanguage = german, FileSizeBytes = 2048, TranslatedCharacterCount = 900, ElapsedTranslationTimeMillis = 1500,
                    GlossaryChoice = DocumentTranslationGlossaryChoice.Recommendation, Formality = DocTransStatisticFormality.More,
                    DetailedErrorCode = "E42", Error = DocumentTranslationStatisticErrorKind.UsageLimitExceeded,
                }),
                new()
                {
                    EventId = EventID.TranslatorDocumentRetryClicked,
                    DocumentTranslationData = new()
                    {
                        FileType = "pdf", TargetLanguage = "de-DE", FileSizeBytes = 2048, TranslatedCharacterCount = 900, ElapsedTranslationTimeMs = 1500,
                        TranslatorGlossaryMode = TranslatorGlossaryMode.Recommendation, TranslatorFormalityMode = TranslatorFormalityMode.More,
                        DetailedErrorCode = "E42", Error = "freeUserResourceExhausted",
                    },
                }
            },
            {
                new DocumentTranslationStatistic(DocumentTranslationStatisticKind.ErrorTapMenuItem, new() { FileType = "", DetailedErrorCode = "  " }),
                new() { EventId = EventID.TranslatorDocumentMenuItemError, DocumentTranslationData = new() }
            },
            {
                new TabSwitchStatistic(TabSwitchStatistic.Tab.Document),
                new() { EventId = EventID.NavigationTabSwitched, PageId = PageID.DocumentTranslation, TranslatorTabSwitchData = new() { TranslatorTabSwitchType = TranslatorTabSwitchType.Document } }
            },
            {
                new SavedTranslationsStatistic(SavedTranslationsStatistic.SavedTranslationsAction.Delete, 3),
                new() { EventId = EventID.SavedTranslationsEntryDeleted, PageId = PageID.SavedTranslationsTab, SavedTranslationsData = new() { SavedTranslationsCount = 3 } }
            },
            {
                new SavedTranslationsStatistic(SavedTranslationsStatistic.SavedTranslationsAction.Retranslate, null),
                new() { EventId = EventID.SavedTranslationsRetranslated, PageId = PageID.SavedTranslationsTab }
            },
            {
                new DocTransFormalityStatistic(DocTransFormalityStatistic.Kind.Open, DocTransStatisticFormality.Less),
                new() { EventId = EventID.TranslatorDocumentFormalityDropdownOpenClicked }
            },
            {
                new DocTransFormalityStatistic(DocTransFormalityStatistic.Kind.Select, DocTransStatisticFormality.Less),
                new() { EventId = EventID.TranslatorDocumentFormalityDropdownClicked, DocumentTranslationFormalityDropdownClickedData = new() { TranslatorFormalityMode = TranslatorFormalityMode.Less } }
            },
            {
                new QuickyTranslationStatistic(QuickyTranslationStatistic.QuickyUsage.Shortcut, CultureInfo.GetCultureInfo("en-US"), german, 120, 400, 300, "mail"),
                new()
                {
                    EventId = EventID.QuickyToggleShortcut,
                    QuickTranslationData = new() { SourceLanguage = "en-us", TargetLanguage = "de-de", TranslatedCharacterCount = 120, WindowSize = new() { Width = 400, Height = 300 }, SourceApplication = "mail" },
                }
            },
            {
                new PdfDetectionStatistic(500, new[] { CultureInfo.GetCultureInfo("fr"), german }, 3),
                new() { EventId = EventID.PdfDetection, PdfRecognitionData = new() { CharacterCount = 500, OcrLanguage = "de,fr", PageCount = 3 } }
            },
            {
                new FeedbackSendStatistic(4, DeepL.Models.Feedback.FeedbackTopic.DocTranslation),
                new() { EventId = EventID.FeedbackSent, FeedbackSendData = new() { Rating = 4, FeedbackTopic = DeepL.Pb.Analytics.Windows.FeedbackTopic.DocumentTranslation } }
            },
            {
                new PdfConsentStatistic(PdfConsentStatistic.ConsentType.Modal, PdfConsentStatistic.ClickedButton.BottomAdvise),
                new()
                {
                    EventId = EventID.PdfPrivacyModalButtonClicked,
                    DocumentTranslationPrivacyPolicyModalButtonClickedData = new() { State = DocumentTranslationPrivacyPolicyModalButtonState.BottomAdvise },
                }
            },
            {
                new UpdateStatistic(new Version(1, 2, 3, 4), new Version(1, 3, 0, 0)),
                new() { EventId = EventID.Update, UpdateData = new() { FromVersion = "1.2.3", ToVersion = "1.3.0" } }
            },
            {
                new MenuBarClickStatistic(MenuBarClickStatistic.MenuBarItem.ClosePro3),
                new() { EventId = EventID.TranslatorMenuBarItemCloseProEnded3Clicked }
            },
        };

        [Theory]
        [MemberData(nameof(Events))]
        public void MapsEventIdAndData(Statistic statistic, WindowsStatistic expected)
        {
            // The with copy sets empty client details and leaves the row's own statistic
            // untouched.
            var record = mapper.Map(statistic with { ClientInformation = noDetails });

            // The rows set no ids, so both are cleared to the protobuf default of an empty string.
            record.InstanceId = record.SessionId = "";
            // Setting the sub-messages to null means the rows need not spell out what the empty
            // client details map to.
            record.ClientInfos = null;
            record.UserInfos = null;
            Assert.Equal(expected, record);
        }

        /// <summary>
        /// Each kind is cast from a number outside its enum's members, so the mapper has no case
        /// for it.
        /// </summary>
        public static TheoryData<Statistic> UnknownKinds => new()
        {
            new OpenedStatistic((OpenMode)99, null, TimeSpan.Zero),
            new DocumentTranslationStatistic((DocumentTranslationStatisticKind)99, new()),
            new ExcludedApplicationStatistic((ExcludedApplicationStatisticKind)99, "game"),
        };

        /// <summary>
        /// An unknown kind fails the whole mapping with ArgumentOutOfRangeException, and no record
        /// comes back.
        /// </summary>
        [Theory]
        [MemberData(nameof(UnknownKinds))]
        public void UnknownKindsFailTheRecord(Statistic statistic) =>
            Assert.Throws<ArgumentOutOfRangeException>(() => mapper.Map(statistic with { ClientInformation = noDetails }));

        [Fact]
        public void MergesExternalPayloadOverTheRecord()
        {
            // The payload sets scalar fields, a repeated field and a field inside the ClientInfos
            // sub-message, so one test covers each way of merging.
            const string payload = """
                {"eventId": "EVENT_ID_COPY", "pageId": "PAGE_ID_INFO", "sessionId": "external",
                 "clientExperiments": [{"id": 9, "variant": 1}], "clientInfos": {"appVersion": "9.9"}}
                """;
            // The statistic itself carries the language de-DE and experiment 4, giving the merge
            // something to combine with.
            var record = mapper.Map(new ExternalStatistic(payload, ViewOpenedKind.Quicky)
            {
                ClientInformation = new ClientInformation { InterfaceLanguage = german },
                ActiveExperiments = new[] { new Experiment(4, ABVariant.B, 30) },
            });

            Assert.Equal(EventID.Copy, record.EventId);
            // The page comes from the statistic's ViewOpenedKind, Quicky, and not from the
            // payload's PAGE_ID_INFO.
            Assert.Equal(PageID.Quicky, record.PageId);
            // A scalar the payload sets replaces the record's value, here the session id taken
            // from the statistic.
            Assert.Equal("external", record.SessionId);
            // Repeated fields are appended, not replaced: the record's experiment 4 comes first,
            // then the payload's 9.
            Assert.Equal(new uint[] { 4, 9 }, record.ClientExperiments.Select(e => e.Id));
            // Sub-messages merge field by field: the language stays from the record while the
            // payload adds AppVersion 9.9.
            Assert.Equal(("de-DE", "9.9"), (record.ClientInfos.InterfaceLanguage, record.ClientInfos.AppVersion));
        }

        [Fact]
        public void ExternalPayloadIgnoresUnknownFieldsButNotMalformedJson()
        {
            // A field name the record type doesn't have is skipped without error.
            var known = new ExternalStatistic("""{"eventId": "EVENT_ID_INSERT", "notAField": 1}""", ViewOpenedKind.Info) { ClientInformation = noDetails };

            Assert.Equal(EventID.Insert, mapper.Map(known).EventId);
            // Cut-off JSON must throw, and ThrowsAny also accepts any exception derived from
            // IOException.
            Assert.ThrowsAny<IOException>(() => mapper.Map(known with { Payload = """{"eventId": """ }));
        }
    }
}
