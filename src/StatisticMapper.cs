/*
 * Converts a domain statistic into the protobuf WindowsStatistic message used for analytics. Each
 * call to Map creates a Builder. The Builder first fills a prototype with the fields that every
 * event shares: instance and session ids, client and user information, page id and active
 * experiments. It then dispatches on the statistic's runtime type to a Build overload that sets
 * the event id and any event-specific payload. A statistic type with no matching overload reaches
 * the base-type overload, which marks the result invalid so Map returns null. Several enum
 * translations fall back to an Undefined or Unknown value, while MapMode, MapDocTransKind and the
 * excluded-application mapping throw ArgumentOutOfRangeException.
 */
using System;
using System.Linq;
using DeepL.Pb.Analytics.Windows;
using DeepL.Utilities;
using DeepL.Utilities.Extensions;

using Google.Protobuf;

using ABVariant = DeepL.Utilities.ABExperimentation.ABVariant;
using DocTransGlossaryKind = DeepL.Models.Statistics.Domain.DocTransGlossaryStatistic.Kind;
using ExcludedApplicationStatisticKind = DeepL.Models.Statistics.Domain.ExcludedApplicationStatisticKind;
using ModelsFeedbackTopic = DeepL.Models.Feedback.FeedbackTopic;
using ModelsSize = DeepL.Utilities.Geometry.Size;
using OpenedStatistic = DeepL.Models.Statistics.Domain.OpenedStatistic;
using ProtoExperimentInfos = DeepL.Pb.Analytics.Windows.ExperimentInfos;
using QuickyUsage = DeepL.Models.Statistics.Domain.QuickyTranslationStatistic.QuickyUsage;
using SavedTranslationsAction = DeepL.Models.Statistics.Domain.SavedTranslationsStatistic.SavedTranslationsAction;
using StatisticModels = DeepL.Models.Statistics.Statistic;
using StatisticProto = DeepL.Pb.Analytics.Windows.WindowsStatistic;
using UserUiTheme = DeepL.Models.Statistics.UserUiTheme;

namespace DeepL.Rpc.Statistics
{
    /// <summary>
    /// Stateless apart from the shared static JSON parser: all per-statistic state lives in a fresh
    /// Builder, so separate Map calls do not share a message object.
    /// </summary>
    internal sealed class StatisticMapper : Mapper<StatisticModels, StatisticProto>
    {
        /// <summary>
        /// Returns null rather than throwing when the statistic's runtime type has no dedicated
        /// Build overload. Exceptions from the enum mappers or the JSON parser propagate to the
        /// caller.
        /// </summary>
        public override StatisticProto Map(StatisticModels value) => new Builder(value).Map();

        /// <summary>
        /// Shared by every Builder and used only for ExternalStatistic payloads. Ignoring unknown
        /// fields lets a payload carry JSON fields that this message schema does not define,
        /// without the parse failing.
        /// </summary>
        private static readonly JsonParser jsonParser = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));

        /// <summary>
        /// Single-use helper that owns one message under construction. The constructor does all the
        /// work, and Map only hands out the result.
        /// </summary>
        private class Builder
        {
            /// <summary>
            /// Created once by CreatePrototype and then mutated in place by exactly one Build
            /// overload.
            /// </summary>
            private readonly StatisticProto item;
            /// <summary>
            /// Starts true and is cleared only by the fallback Build overload for unrecognised
            /// statistic types.
            /// </summary>
            private bool isValidItem;
            public Builder(StatisticModels statistic)
            {
                // The prototype must be built before dispatch, because Build overloads overwrite
                // fields it set, such as PageId, and the ExternalStatistic overload merges into
                // it. Reordering these steps would lose those overrides.
                item = CreatePrototype(statistic);
                isValidItem = true;
                // The dynamic cast makes overload resolution happen at run time on the object's
                // actual type. The most specific Build overload is chosen, for example the
                // OpenedStatistic one for an OpenedStatistic instance. A type with no overload of
                // its own binds to Build(StatisticModels), which invalidates the item.
                Build((dynamic)statistic);
            }

            /// <summary>
            /// Invalid items are reported as null so that callers can drop statistics this mapper
            /// does not recognise.
            /// </summary>
            public StatisticProto Map() => isValidItem ? item : null;

            /// <summary>
            /// Every listed OpenMode maps one-to-one. Any other value throws, which aborts the
            /// whole mapping instead of sending an event with an unknown origin.
            /// </summary>
            private OpenedEventFrom MapMode(Models.Statistics.Domain.OpenMode mode)
            {
                switch (mode)
                {
                    case Models.Statistics.Domain.OpenMode.Restore:
                        return OpenedEventFrom.Restore;
                    case Models.Statistics.Domain.OpenMode.ClickOut:
                        return OpenedEventFrom.ClickOut;
                    case Models.Statistics.Domain.OpenMode.Default:
                        return OpenedEventFrom.Default;
                    case Models.Statistics.Domain.OpenMode.XmlExToTray:
                        return OpenedEventFrom.Xmlex;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(mode));
                }
            }

            /// <summary>
            /// Chooses the event id for document-translation statistics. Unlike the view mapping
            /// below, an unlisted kind throws ArgumentOutOfRangeException rather than producing an
            /// Undefined event.
            /// </summary>
            private EventID MapDocTransKind(Models.Statistics.Domain.DocumentTranslationStatisticKind kind)
            {
                switch (kind)
                {
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.FileTapMenuItem:
                        return EventID.TranslatorDocumentMenuItemFile;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ClickCancel:
                        return EventID.TranslatorDocumentCancelClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ClickClose:
                        return EventID.TranslatorDocumentCloseClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ClickDownloadDetails:
                        return EventID.TranslatorDocumentDownloadDetailsClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ClickDownloadTranslation:
                        return EventID.TranslatorDocumentDownloadTranslationClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ClickGotoSettings:
                        return EventID.TranslatorDocumentGotoSettingClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ClickRetry:
                        return EventID.TranslatorDocumentRetryClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ClickSelectFileButton:
                        return EventID.TranslatorDocumentSelectFileClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ClickUnlockProLink:
                        return EventID.TranslatorDocumentUnlockProClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ClickWhatLink:
                        return EventID.TranslatorDocumentWhatClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.DialogCancel:
                        return EventID.TranslatorDocumentDialogCancelClicked;
                    case Models.Statistics.Domain.DocumentTranslationStatisticKind.ErrorTapMenuItem:
                        return EventID.TranslatorDocumentMenuItemError;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(kind));
                }
            }


            /// <summary>
            /// Used both for the shared prototype page and for ExternalStatistic. Unlisted view
            /// kinds yield PageID.Undefined instead of throwing, so a new view kind never breaks
            /// event sending.
            /// </summary>
            private PageID MapViewOpenedKind(Models.Statistics.Domain.ViewOpenedKind kind)
            {
                switch (kind)
                {
                    case Models.Statistics.Domain.ViewOpenedKind.Translator:
                        return PageID.Translator;
                    case Models.Statistics.Domain.ViewOpenedKind.DocumentTranslation:
                        return PageID.DocumentTranslation;
                    case Models.Statistics.Domain.ViewOpenedKind.Settings:
                        return PageID.Settings;
                    case Models.Statistics.Domain.ViewOpenedKind.Info:
                        return PageID.Info;
                    case Models.Statistics.Domain.ViewOpenedKind.Quicky:
                        return PageID.Quicky;
                    case Models.Statistics.Domain.ViewOpenedKind.DisabledForeration:
                        return PageID.DisabledForeration;
                    case Models.Statistics.Domain.ViewOpenedKind.SizeInfo:
                        return PageID.SizeInfo;
                    case Models.Statistics.Domain.ViewOpenedKind.ExceededSizeInfo:
                        return PageID.ExceededSizeInfo;
                    case Models.Statistics.Domain.ViewOpenedKind.UnknownOmniSizeInfo:
                        return PageID.UnknownOmnySizeInfo;
                    case Models.Statistics.Domain.ViewOpenedKind.Inactive:
                        return PageID.Inactive;
                    case Models.Statistics.Domain.ViewOpenedKind.QuickySettings:
                        return PageID.QuickySettings;
                    case Models.Statistics.Domain.ViewOpenedKind.SettingsShortcut:
                        return PageID.SettingsShortcut;
                    case Models.Statistics.Domain.ViewOpenedKind.SettingsProxy:
                        return PageID.SettingsProxy;
                    case Models.Statistics.Domain.ViewOpenedKind.SavedTranslationsTab:
                        return PageID.SavedTranslationsTab;
                    default:
                        return PageID.Undefined;
                }
            }


            /// <summary>
            /// Both sizes go through MapSize, so a missing screen or window size becomes 0 x 0
            /// instead of throwing.
            /// </summary>
            private static ResolutionInfos MapResolutionInformation(Models.Statistics.ResolutionInformation resolutionInformation) => new ResolutionInfos
            {
                ScreenSize = MapSize(resolutionInformation.ScreenInfo),
                WindowSize = MapSize(resolutionInformation.WindowInfo)
            };

            /// <summary>
            /// Builds the part of the message that does not depend on the event type. Build
            /// overloads later add the event id and payload to this same object.
            /// </summary>
            private StatisticProto CreatePrototype(StatisticModels statistic)
            {
                // Guid format "d" gives the 32 hex digits in hyphenated groups, with no braces.
                var prototype = new StatisticProto
                {
                    InstanceId = statistic.UserId.ToString("d"),
                    ClientInfos = CreateClientInfos(statistic),
                    UserInfos = CreateUserInfos(statistic),
                    SessionId = statistic.SessionId.ToString()
                };

                // Only view-tracking statistics carry a page. For any other type the as-cast
                // yields null, the property pattern fails and the page stays Undefined. A
                // view-tracking statistic whose ViewOpenedKind is null also gets Undefined.
                prototype.PageId = (statistic as Models.Statistics.Domain.ViewTrackingStatistic)?.ViewOpenedKind is { } kind
                    ? MapViewOpenedKind(kind)
                    : PageID.Undefined;


                // Each active experiment becomes one entry. Variant B is encoded as 2, and every
                // other variant, including A, as 1. For example, experiment 7 on variant B with
                // breakout 3 becomes {Id 7, Variant 2, Breakout 3}.
                prototype.ClientExperiments.AddRange(statistic.ActiveExperiments.Select(e => new ProtoExperimentInfos
                {
                    Id = (uint)e.Id,
                    Variant = e.Variant == ABVariant.B ? 2u : 1u,
                    Breakout = (uint)e.Breakout
                }));

                return prototype;
            }

            /// <summary>
            /// Copies optional sections of the client information into the message. Each section is
            /// written only when present, so an absent section leaves the protobuf defaults in
            /// place.
            /// </summary>
            private static ClientInfos CreateClientInfos(StatisticModels statistic)
            {
                var infos = new ClientInfos();
                var info = statistic.ClientInformation;

                // The UI theme is set only inside this branch. A client without an interface
                // language therefore sends neither language nor theme, even if a theme is known.
                if (info.InterfaceLanguage is { })
                {
                    infos.InterfaceLanguage = info.InterfaceLanguage.Name;
                    infos.UiTheme = info.UserUiTheme switch
                    {
                        UserUiTheme.Default => UiTheme.Default,
                        UserUiTheme.Dark => UiTheme.Dark,
                        _ => UiTheme.Unspecified,
                    };
                }

                // Generated protobuf string setters reject null. The ?. chains below therefore
                // skip an assignment when a version or its string form is null. OsVersion is
                // assigned directly and so expects a non-null OSVersion.
                if (info.VersionInformation is { } versionInformation)
                {
                    versionInformation.AppVersion?.ToString()?.Apply(x => infos.AppVersion = x);
                    versionInformation.AppSemanticVersion?.Apply(x => infos.AppFullVersion = x);
                    infos.OsVersion = versionInformation.OSVersion;
                    versionInformation.EnvironmentVersion?.ToSemanticVersionString()?.Apply(x => infos.EnvironmentVersion = x);
                    versionInformation.CoreAppVersion?.ToSemanticVersionString()?.Apply(x => infos.CoreAppVersion = x);
                    versionInformation.CoreDesktopVersion?.ToSemanticVersionString()?.Apply(x => infos.CoreDesktopVersion = x);
                    versionInformation.CoreRegistryVersion?.ToSemanticVersionString()?.Apply(x => infos.CoreRegisteredVersion = x);
                    versionInformation.IsApp64Bit.Apply(x => infos.IsApp64Bit = x);
                    versionInformation.IsOs64Bit.Apply(x => infos.IsOs64Bit = x);

                    // Installer kinds other than Desktop and Standalone are reported as Unknown.
                    infos.Installer = versionInformation.Installer switch
                    {
                        Models.Statistics.VersionInformation.InstallerVersion.Desktop => Installer.Desktop,
                        Models.Statistics.VersionInformation.InstallerVersion.Standalone => Installer.Standalone,
                        _ => Installer.Unknown,
                    };
                }

                if (info.ResolutionInformation is { } resolutionInformation)
                {
                    infos.ResolutionInfos = MapResolutionInformation(resolutionInformation);
                }

                // The model's UseQuicky flag is sent in the UseInstantViewer field.
                if (info.SettingsInformation is { } settingsInformation)
                {
                    infos.SettingsInfos = new SettingsInfos
                    {
                        UseDefaultShortcut = settingsInformation.UseDefaultShortcut,
                        ShortcutDeactivated = settingsInformation.ShortcutDeactivated,
                        UseProxy = settingsInformation.UseProxy,
                        UseInstantViewer = settingsInformation.UseQuicky,
                        UseCaptureScreen = settingsInformation.UseCaptureScreen,
                    };
                }

                // Runs after the version block, so AppBuild mirrors whatever AppVersion ended up
                // as. That is the protobuf default when no version information or no AppVersion
                // was present.
                infos.AppBuild = infos.AppVersion;

                return infos;
            }

            /// <summary>
            /// A missing UserInformation section is reported as a user who is neither Pro nor SSO.
            /// </summary>
            private static UserInfos CreateUserInfos(StatisticModels statistic) =>
                new UserInfos
                {
                    ProUser = statistic.ClientInformation.UserInformation?.IsProUser ?? false,
                    SsoUser = statistic.ClientInformation.UserInformation?.IsSsoUser ?? false,
                };

            /// <summary>
            /// Fallback reached by the dynamic dispatch only when no more specific overload fits
            /// the runtime type. It leaves the prototype untouched but makes Map return null.
            /// </summary>
            private void Build(StatisticModels statistic) => isValidItem = false;
            private void Build(Models.Statistics.Domain.AppQuitStatistic statistic) => item.EventId = EventID.AppQuit;
            private void Build(Models.Statistics.Domain.AppStartedStatistic statistic) => item.EventId = EventID.AppStart;
            /// <summary>
            /// Closed events also record the process string in their fast-data payload.
            /// </summary>
            private void Build(Models.Statistics.Domain.ClosedStatistic statistic)
            {
                item.EventId = EventID.Closed;
                item.ClosedFastData = new ClosedData { Process = statistic.Process };
            }
            private void Build(Models.Statistics.Domain.CopyStatistic statistic) => item.EventId = EventID.Copy;
            private void Build(Models.Statistics.Domain.InsertStatistic statistic) => item.EventId = EventID.Insert;
            private void Build(Models.Statistics.Domain.InstalledStatistic statistic) => item.EventId = EventID.InstalledFast;
            private void Build(Models.Statistics.Domain.ReinstalledStatistic statistic) => item.EventId = EventID.Reinstalled;
            private void Build(Models.Statistics.Domain.LoggedInStatistic statistic) => item.EventId = EventID.LoggedInFast;
            /// <summary>
            /// OpenedData always carries the open mode. MapMode throws for unknown modes, so such a
            /// statistic fails to map at all.
            /// </summary>
            private void Build(OpenedStatistic statistic)
            {
                item.EventId = EventID.OpenedFast;
                var data = new OpenedData { From = MapMode(statistic.Mode) };
                // The process is written only when it is non-null.
                statistic.Process?.Apply(process => data.Process = process);
                // A zero or negative shortcut time is treated as "not measured" and left at the
                // protobuf default of 0.
                if (statistic.ShortcutTime > TimeSpan.Zero)
                {
                    // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                    // value. For example, 1234.5 ms becomes 1234 and 1235.5 ms becomes 1236. A
                    // duration beyond Int32 milliseconds throws OverflowException.
                    data.ShortcutTime = Convert.ToInt32(statistic.ShortcutTime.TotalMilliseconds);
                }

                item.OpenedData = data;
            }
            private void Build(Models.Statistics.Domain.ShortcutDisabledStatistic statistic) => item.EventId = EventID.ShortcutDisabled;

            private void Build(Models.Statistics.Domain.UninstalledStatistic statistic) => item.EventId = EventID.UninstalledFast;

            /// <summary>
            /// The event id comes from the statistic's kind and the payload from its data object.
            /// Each nullable data field is sent only when present.
            /// </summary>
            private void Build(Models.Statistics.Domain.DocumentTranslationStatistic statistic)
            {
                // Local helper: numeric fields are cast to uint only when they have a value,
                // otherwise they stay 0. Formality and error are always written, and each maps a
                // null to its own default.
                DocumentTranslationData MapData(Models.Statistics.Domain.DocumentTranslationStatisticData data)
                {
                    var result = new DocumentTranslationData();
                    // A null FileType skips the assignment through the ?. chain.
                    data.FileType?.ApplyNonEmpty(x => result.FileType = x);
                    if (data.TargetLanguage is { } targetLang)
                    {
                        result.TargetLanguage = targetLang.Name;
                    }

                    if (data.FileSizeBytes != null)
                    {
                        result.FileSizeBytes = (uint)data.FileSizeBytes;
                    }

                    if (data.TranslatedCharacterCount != null)
                    {
                        result.TranslatedCharacterCount = (uint)data.TranslatedCharacterCount;
                    }

                    if (data.ElapsedTranslationTimeMillis != null)
                    {
                        result.ElapsedTranslationTimeMs = (uint)data.ElapsedTranslationTimeMillis;
                    }

                    // Left unset when no glossary choice was recorded. Unlisted choices become
                    // Undefined.
                    if (data.GlossaryChoice is { } glossaryChoice)
                    {
                        result.TranslatorGlossaryMode = glossaryChoice switch
                        {
                            Models.Statistics.Domain.DocumentTranslationGlossaryChoice.Disabled => TranslatorGlossaryMode.Disabled,
                            Models.Statistics.Domain.DocumentTranslationGlossaryChoice.Recommendation => TranslatorGlossaryMode.Recommendation,
                            Models.Statistics.Domain.DocumentTranslationGlossaryChoice.Custom => TranslatorGlossaryMode.Custom,
                            _ => TranslatorGlossaryMode.Undefined,
                        };
                    }

                    result.TranslatorFormalityMode = MapTranslatorFormalityMode(data.Formality);

                    // Whitespace-only codes are dropped, so the field is either a meaningful code
                    // or the protobuf default.
                    if (!string.IsNullOrWhiteSpace(data.DetailedErrorCode))
                    {
                        result.DetailedErrorCode = data.DetailedErrorCode;
                    }

                    // Written unconditionally. A null error maps to an empty string, which is the
                    // same value an unset protobuf string field would have.
                    result.Error = MapErrorKind(data.Error);

                    return result;
                }

                item.EventId = MapDocTransKind(statistic.Kind);
                item.DocumentTranslationData = MapData(statistic.Data);
            }

            /// <summary>
            /// The selected file count is cast to uint without a range check.
            /// </summary>
            private void Build(Models.Statistics.Domain.DocumentTranslationAmountStatistic statistic)
            {
                item.EventId = EventID.DocumentTranslationSelectedFiles;
                item.DocumentAmountData = new DocumentAmountData
                {
                    NumberOfFiles = (uint)statistic.DocumentAmount,
                };
            }

            /// <summary>
            /// Only the event id is set here. The page for this event comes from the prototype, via
            /// ViewTrackingStatistic, if the statistic is one.
            /// </summary>
            private void Build(Models.Statistics.Domain.ViewOpenedStatistic statistic) => item.EventId = EventID.NavigationViewOpened;

            /// <summary>
            /// The switched tab sets two things: the tab-switch payload and the page id. The page
            /// id overrides whatever the prototype set. An unlisted tab gives Undefined in both.
            /// </summary>
            private void Build(Models.Statistics.Domain.TabSwitchStatistic statistic)
            {
                item.EventId = EventID.NavigationTabSwitched;
                item.TranslatorTabSwitchData = new TranslatorTabSwitchData
                {
                    TranslatorTabSwitchType = statistic.SwitchedTab switch
                    {
                        Models.Statistics.Domain.TabSwitchStatistic.Tab.Text => TranslatorTabSwitchType.Text,
                        Models.Statistics.Domain.TabSwitchStatistic.Tab.Document => TranslatorTabSwitchType.Document,
                        Models.Statistics.Domain.TabSwitchStatistic.Tab.SavedTranslations => TranslatorTabSwitchType.SavedTranslations,
                        _ => TranslatorTabSwitchType.Undefined
                    }
                };
                // Text maps to the Translator page and Document to DocumentTranslation, so a
                // text-tab switch reports PageID.Translator.
                item.PageId = statistic.SwitchedTab switch
                {
                    Models.Statistics.Domain.TabSwitchStatistic.Tab.Text => PageID.Translator,
                    Models.Statistics.Domain.TabSwitchStatistic.Tab.Document => PageID.DocumentTranslation,
                    Models.Statistics.Domain.TabSwitchStatistic.Tab.SavedTranslations => PageID.SavedTranslationsTab,
                    _ => PageID.Undefined
                };
            }

            /// <summary>
            /// Opening the formality dropdown and choosing a value are separate events. Only the
            /// choice carries a payload.
            /// </summary>
            private void Build(Models.Statistics.Domain.DocTransFormalityStatistic statistic)
            {
                item.EventId = statistic.ClickKind == Models.Statistics.Domain.DocTransFormalityStatistic.Kind.Open
                    ? EventID.TranslatorDocumentFormalityDropdownOpenClicked
                    : EventID.TranslatorDocumentFormalityDropdownClicked;

                // Equivalent to ClickKind not being Open. Any non-Open kind, including unlisted
                // ones, is treated as a selection and sends the selected formality.
                if (item.EventId is EventID.TranslatorDocumentFormalityDropdownClicked)
                {
                    item.DocumentTranslationFormalityDropdownClickedData =
                        new DocumentTranslationFormalityDropdownClickedData
                        {
                            TranslatorFormalityMode = MapTranslatorFormalityMode(statistic.SelectedFormality),
                        };
                }
            }

            /// <summary>
            /// A null formality falls through to the discard arm, because in a switch expression
            /// the discard pattern also matches null. Null and unlisted values both become
            /// Undefined.
            /// </summary>
            private static TranslatorFormalityMode MapTranslatorFormalityMode(Models.Statistics.Domain.DocTransStatisticFormality? formality)
            {
                return formality switch
                {
                    Models.Statistics.Domain.DocTransStatisticFormality.Default => TranslatorFormalityMode.Default,
                    Models.Statistics.Domain.DocTransStatisticFormality.Less => TranslatorFormalityMode.Less,
                    Models.Statistics.Domain.DocTransStatisticFormality.More => TranslatorFormalityMode.More,
                    _ => TranslatorFormalityMode.Undefined,
                };
            }

            /// <summary>
            /// Translates error kinds into the fixed string codes the analytics message expects.
            /// The null arm comes before the discard so that "no error" sends an empty string.
            /// Unlisted non-null kinds share "translationUnknown" with the Unknown kind.
            /// </summary>
            private static string MapErrorKind(Models.Statistics.Domain.DocumentTranslationStatisticErrorKind? dataError)
            {
                return dataError switch
                {
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.FileSizeTooBig => "fileSizeTooBig",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.FileSizeZero => "fileSizeZero",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.LanguagesAreEqual => "translationLanguagesAreEqual",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.NotFound => "translationDocumentNotFound",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.NotSupportedLanguage => "translationLanguageIsNotSupported",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.ProOnly => "fileTypeProOnly",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.UnsupportedExtension => "translationExtensionNotSupported",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.Unspecified => "translationUnspecified",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.UsageLimitExceeded => "freeUserResourceExhausted",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.UploadFailed => "uploadFailed",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.ToManyErrorsInDocument => "translationToManyErrorsInDocument",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.Internal => "translationInternal",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.DownloadFailed => "downloadFailed",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.Unknown => "translationUnknown",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.MoveOutputDocumentFailed => "moveFailed",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.GrpcPermissionDenied => "grpcPermissionDenied",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.TooLargeParagraph => "tooLargeParagraph",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.PdfEncrypted => "pdfEncrypted",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.TooManyCharacters => "tooManyCharacters",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.FailedToOpenDocument => "failedToOpenDocument",
                    Models.Statistics.Domain.DocumentTranslationStatisticErrorKind.UnsupportedEncodingDetected => "unsupportedEncodingDetected",
                    null => string.Empty,
                    _ => "translationUnknown",
                };
            }

            /// <summary>
            /// The application title is copied as given. An unlisted kind throws, with the
            /// parameter name "Kind" from nameof.
            /// </summary>
            private void Build(Models.Statistics.Domain.ExcludedApplicationStatistic statistic)
            {
                item.EventId = statistic.Kind switch
                {
                    ExcludedApplicationStatisticKind.Available => EventID.TranslatorExcludedApplicationAvailable,
                    ExcludedApplicationStatisticKind.Forbidden => EventID.TranslatorExcludedApplicationForbidden,
                    _ => throw new ArgumentOutOfRangeException(nameof(statistic.Kind)),
                };
                item.ExcludedApplicationData = new ExcludedApplicationData { ApplicationTitle = statistic.ExcludedApplication };
            }

            /// <summary>
            /// An unlisted menu item still produces a valid message, with EventID.Undefined, rather
            /// than a null result.
            /// </summary>
            private void Build(Models.Statistics.Domain.MenuBarClickStatistic statistic)
            {
                item.EventId = statistic.Item switch
                {
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.Ask => EventID.TranslatorMenuBarItemAskClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.AskBeta => EventID.TranslatorMenuBarItemAskBetaClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.AskPro => EventID.TranslatorMenuBarItemAskProClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.AskPro2 => EventID.TranslatorMenuBarItemAskPro2Clicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.AskPro3 => EventID.TranslatorMenuBarItemAskPro3Clicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.AskSupport => EventID.TranslatorMenuBarItemAskSupportClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.Close => EventID.TranslatorMenuBarItemCloseClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.ClosePro => EventID.TranslatorMenuBarItemCloseProClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.ClosePro2 => EventID.TranslatorMenuBarItemClosePro2Clicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.ClosePro3 => EventID.TranslatorMenuBarItemCloseProEnded3Clicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.Simpv => EventID.TranslatorMenuBarItemSimpvClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.SimpvBeta => EventID.TranslatorMenuBarItemSimpvBetaClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.Tree => EventID.TranslatorMenuBarItemTreeClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.OpenOptions => EventID.TranslatorMenuBarItemOpenOptionsClicked,
                    Models.Statistics.Domain.MenuBarClickStatistic.MenuBarItem.OpenChangelog => EventID.TranslatorMenuBarItemOpenChangelogClicked,
                    _ => EventID.Undefined,
                };
            }

            /// <summary>
            /// Unlisted usages become EventID.Undefined, but the full translation payload is still
            /// attached.
            /// </summary>
            private void Build(Models.Statistics.Domain.QuickyTranslationStatistic statistic)
            {
                item.EventId = statistic.Usage switch
                {
                    QuickyUsage.ClickCopy => EventID.QuickyCopyClicked,
                    QuickyUsage.ClickCopyMenu => EventID.QuickyCopyMenuClicked,
                    QuickyUsage.Shortcut => EventID.QuickyToggleShortcut,
                    QuickyUsage.ClickOpen => EventID.QuickyOpen,
                    QuickyUsage.ClickClose => EventID.QuickyClose,
                    _ => EventID.Undefined
                };
                // Language names are lowercased with the current culture's rules, so "de-DE"
                // becomes "de-de". Both languages must be non-null, because Name is read directly.
                item.QuickTranslationData = new QuickTranslationData
                {
                    SourceLanguage = statistic.SourceLanguage.Name.ToLower(),
                    TargetLanguage = statistic.TargetLanguage.Name.ToLower(),
                    TranslatedCharacterCount = (uint)statistic.TranslatedCharacterCount,
                    WindowSize = new Size { Width = (uint)statistic.QuickyWindowWidth, Height = (uint)statistic.QuickyWindowHeight },
                    SourceApplication = statistic.SourceApplication,
                };
            }

            /// <summary>
            /// Always reports the saved-translations tab as the page, replacing whatever the
            /// prototype derived.
            /// </summary>
            private void Build(Models.Statistics.Domain.SavedTranslationsStatistic statistic)
            {
                item.EventId = statistic.Action switch
                {
                    SavedTranslationsAction.Delete => EventID.SavedTranslationsEntryDeleted,
                    SavedTranslationsAction.Retranslate => EventID.SavedTranslationsRetranslated,
                    SavedTranslationsAction.CopyToClipboard => EventID.SavedTranslationsCopiedToClipboard,
                    SavedTranslationsAction.RestoreInTranslator => EventID.SavedTranslationsRestoredInTranslator,
                    _ => EventID.Undefined
                };
                // The count payload is attached only when a count was recorded. Otherwise
                // SavedTranslationsData stays unset.
                if (statistic.SavedTranslationsCount is {} count)
                {
                    item.SavedTranslationsData = new SavedTranslationsData()
                    {
                        SavedTranslationsCount = (uint)count
                    };
                }
                item.PageId = PageID.SavedTranslationsTab;
            }

            /// <summary>
            /// The payload is protobuf JSON for a whole WindowsStatistic. Malformed JSON makes the
            /// parser throw, and that exception leaves the Builder constructor.
            /// </summary>
            private void Build(Models.Statistics.Domain.ExternalStatistic statistic)
            {
                var proto = jsonParser.Parse<StatisticProto>(statistic.Payload);

                // Protobuf merge semantics apply here. Scalar fields that are set in the payload
                // overwrite the prototype's values, nested messages merge field by field, and
                // repeated fields such as ClientExperiments are appended to the prototype's
                // entries.
                item.MergeFrom(proto);

                // Runs after the merge, so the statistic's own view kind wins over any page id
                // present in the payload.
                item.PageId = MapViewOpenedKind(statistic.ViewOpenedKind);
            }

            private void Build(Models.Statistics.Domain.ClickOutStatistic statistic)
            {
                item.EventId = EventID.Clickout;
                item.ClickoutData = new ClickoutData()
                {
                    Cid = statistic.Cid,
                    UtmMedium = statistic.UtmMedium,
                    UtmSource = statistic.UtmSource
                };
            }

            /// <summary>
            /// The OCR languages are joined as sorted two-letter codes. For example, French, German
            /// and English give "de,en,fr". Duplicates are kept, and an empty list gives an empty
            /// string.
            /// </summary>
            private void Build(Models.Statistics.Domain.PdfDetectionStatistic statistic)
            {
                item.EventId = EventID.PdfDetection;
                item.PdfRecognitionData = new PdfRecognitionData
                {
                    CharacterCount = (uint)statistic.CharacterCount,
                    OcrLanguage = string.Join(",", statistic.OcrLanguages.Select(lang => lang.TwoLetterISOLanguageName).OrderBy(x => x)),
                    PageCount = (uint)statistic.PageCount,
                };
            }

            private void Build(Models.Statistics.Domain.PdfFileDroppedStatistic statistic) =>
                item.EventId = EventID.PdfFileDropped;

            /// <summary>
            /// The two-letter language name is trimmed before sending. Confidence is copied as is.
            /// </summary>
            private void Build(Models.Statistics.Domain.ImageTextDetectionStatistic statistic)
            {
                item.EventId = EventID.ScreenCaptureOcr;
                item.ScreenCaptureRecognitionData = new ScreenCaptureRecognitionData
                {
                    CharacterCount = (uint)statistic.CharacterCount,
                    ImageSize = new Size
                    {
                        Width = (uint)statistic.ImageWidth,
                        Height = (uint)statistic.ImageHeight,
                    },
                    OcrConfidence = statistic.Confidence,
                    OcrLanguage = statistic.OcrLanguage.TwoLetterISOLanguageName.Trim(),
                };
            }

            /// <summary>
            /// Only the event id is set, with no payload. Unlisted click kinds become Undefined.
            /// </summary>
            private void Build(Models.Statistics.Domain.DocTransGlossaryStatistic statistic)
            {
                item.EventId = statistic.ClickKind switch
                {
                    DocTransGlossaryKind.TargetSelect => EventID.TranslatorDocumentGlossaryTargetDropdownClicked,
                    DocTransGlossaryKind.DropdownSelect => EventID.TranslatorDocumentGlossaryDropdownClicked,
                    _ => EventID.Undefined
                };
            }

            /// <summary>
            /// The star rating is cast to uint without a range check. Unlisted topics become
            /// Unknown.
            /// </summary>
            private void Build(Models.Statistics.Domain.FeedbackSendStatistic statistic)
            {
                item.EventId = EventID.FeedbackSent;
                item.FeedbackSendData = new FeedbackSendData
                {
                    Rating = (uint)statistic.StarRating,
                    FeedbackTopic = statistic.FeedbackTopic switch
                    {
                        ModelsFeedbackTopic.Translations => FeedbackTopic.Translations,
                        ModelsFeedbackTopic.Comparison => FeedbackTopic.Comparison,
                        ModelsFeedbackTopic.DocTranslation => FeedbackTopic.DocumentTranslation,
                        _ => FeedbackTopic.Unknown,
                    },
                };
            }

            /// <summary>
            /// The button payload is attached for every consent type. Only the Modal type gets a
            /// real event id, while other types keep the payload under EventID.Undefined.
            /// </summary>
            private void Build(Models.Statistics.Domain.PdfConsentStatistic statistic)
            {
                item.EventId = statistic.Type == Models.Statistics.Domain.PdfConsentStatistic.ConsentType.Modal ? EventID.PdfPrivacyModalButtonClicked : EventID.Undefined;

                item.DocumentTranslationPrivacyPolicyModalButtonClickedData = new DocumentTranslationPrivacyPolicyModalButtonClickedData
                {
                    State = statistic.Button switch
                    {
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.OpenPrivacyPolicy => DocumentTranslationPrivacyPolicyModalButtonState.OpenPrivacyPolicy,
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.TopAllow => DocumentTranslationPrivacyPolicyModalButtonState.TopAllow,
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.TopDiscard => DocumentTranslationPrivacyPolicyModalButtonState.TopDiscard,
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.TopAllowOption => DocumentTranslationPrivacyPolicyModalButtonState.TopAllowOption,
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.TopClose => DocumentTranslationPrivacyPolicyModalButtonState.TopClose,

                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.BottomOpenOption => DocumentTranslationPrivacyPolicyModalButtonState.BottomOpenOption,
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.BottomOpenPrivacyPolicy => DocumentTranslationPrivacyPolicyModalButtonState.BottomOpenPrivacyPolicy,
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.BottomAdvise => DocumentTranslationPrivacyPolicyModalButtonState.BottomAdvise,
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.BottomDiscard => DocumentTranslationPrivacyPolicyModalButtonState.BottomDiscard,
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.BottomDisable => DocumentTranslationPrivacyPolicyModalButtonState.BottomDisable,
                        Models.Statistics.Domain.PdfConsentStatistic.ClickedButton.BottomClose => DocumentTranslationPrivacyPolicyModalButtonState.BottomClose,
                        _ => DocumentTranslationPrivacyPolicyModalButtonState.Undefined
                    }
                };
            }

            /// <summary>
            /// Both versions are formatted with ToString(3) before being sent as strings.
            /// </summary>
            private void Build(Models.Statistics.Domain.UpdateStatistic statistic)
            {
                item.EventId = EventID.Update;

                item.UpdateData = new UpdateData
                {
                    FromVersion = statistic.From.ToString(3),
                    ToVersion = statistic.To.ToString(3),
                };
            }

            /// <summary>
            /// A null size maps to 0 x 0. Other dimensions are cast to uint without a range check.
            /// </summary>
            internal static Size MapSize(ModelsSize size) => new Size
            {
                Width = (uint)(size?.Width ?? 0),
                Height = (uint)(size?.Height ?? 0),
            };
        }
    }
}
