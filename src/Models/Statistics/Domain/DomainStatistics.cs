/*
 * Declares the domain statistics. Each record derives from Statistic, taking the common user,
 * session, client and experiment fields, and adds its event's data as positional properties.
 * Nested and top-level enums name the kinds and choices within an event. The mapper tests show a
 * statistic's type and kind choosing the record's event id, its properties filling the event data,
 * and undefined enum values failing the mapping. Statistics under ViewTrackingStatistic also give
 * the record's page from their ViewOpenedKind. As records they compare by value and are copied
 * with with to fill the common fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DeepL.Models.Feedback;

namespace DeepL.Models.Statistics.Domain
{
    /// <summary>
    /// A statistic that belongs to a view; its kind gives the record's page.
    /// </summary>
    public abstract record ViewTrackingStatistic(ViewOpenedKind ViewOpenedKind) : Statistic;

    /// <summary>
    /// Records without properties carry no event data; their type alone picks the event, so
    /// AppStartedStatistic gives EventID.AppStart.
    /// </summary>
    public sealed record AppQuitStatistic : Statistic;

    public sealed record AppStartedStatistic : Statistic;

    /// <summary>
    /// Process goes into the closed event's data as ClosedFastData.Process.
    /// </summary>
    public sealed record ClosedStatistic(string Process) : Statistic;

    public sealed record CopyStatistic : Statistic;

    public sealed record InsertStatistic : Statistic;

    public sealed record InstalledStatistic : Statistic;

    public sealed record ReinstalledStatistic : Statistic;

    public sealed record LoggedInStatistic : Statistic;

    /// <summary>
    /// ShortcutTime is sent as whole milliseconds, rounded, so 1234.6 ms gives 1235. A null Process
    /// and a zero time are left unset, and an OpenMode outside the enum throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public sealed record OpenedStatistic(OpenMode Mode, string Process, TimeSpan ShortcutTime) : Statistic;

    public sealed record ShortcutDisabledStatistic : Statistic;

    public sealed record UninstalledStatistic : Statistic;

    /// <summary>
    /// Kind picks the event id (ClickRetry gives TranslatorDocumentRetryClicked) while Data fills
    /// the document translation data; an undefined kind throws ArgumentOutOfRangeException.
    /// </summary>
    public sealed record DocumentTranslationStatistic(DocumentTranslationStatisticKind Kind, DocumentTranslationStatisticData Data) : Statistic;

    public sealed record DocumentTranslationAmountStatistic(int DocumentAmount) : Statistic;

    /// <summary>
    /// Its kind gives both the event and the page; Settings gives PageID.Settings.
    /// </summary>
    public sealed record ViewOpenedStatistic(ViewOpenedKind ViewOpenedKind) : ViewTrackingStatistic(ViewOpenedKind);

    /// <summary>
    /// Besides the tab type, the tab sets the page: Document gives PageID.DocumentTranslation.
    /// </summary>
    public sealed record TabSwitchStatistic(TabSwitchStatistic.Tab SwitchedTab) : Statistic
    {
        public enum Tab
        {
            Text,
            Document,
            SavedTranslations,
        }
    }

    /// <summary>
    /// SelectedFormality reaches the record only for Select; an Open click drops it even when it is
    /// set.
    /// </summary>
    public sealed record DocTransFormalityStatistic(DocTransFormalityStatistic.Kind ClickKind, DocTransStatisticFormality? SelectedFormality) : Statistic
    {
        public enum Kind
        {
            Open,
            Select,
        }
    }

    /// <summary>
    /// An undefined Kind throws ArgumentOutOfRangeException during mapping.
    /// </summary>
    public sealed record ExcludedApplicationStatistic(ExcludedApplicationStatisticKind Kind, string ExcludedApplication) : Statistic;

    /// <summary>
    /// Each item has its own event id and no data; ClosePro3 gives
    /// TranslatorMenuBarItemCloseProEnded3Clicked.
    /// </summary>
    public sealed record MenuBarClickStatistic(MenuBarClickStatistic.MenuBarItem Item) : Statistic
    {
        public enum MenuBarItem
        {
            Ask,
            AskBeta,
            AskPro,
            AskPro2,
            AskPro3,
            AskSupport,
            Close,
            ClosePro,
            ClosePro2,
            ClosePro3,
            Simpv,
            SimpvBeta,
            Tree,
            OpenOptions,
            OpenChangelog,
        }
    }

    /// <summary>
    /// Languages are sent lower-cased with their region, so en-US goes as en-us; the width and
    /// height form the window size.
    /// </summary>
    public sealed record QuickyTranslationStatistic(
        QuickyTranslationStatistic.QuickyUsage Usage,
        CultureInfo SourceLanguage,
        CultureInfo TargetLanguage,
        int TranslatedCharacterCount,
        int QuickyWindowWidth,
        int QuickyWindowHeight,
        string SourceApplication) : Statistic
    {
        public enum QuickyUsage
        {
            ClickCopy,
            ClickCopyMenu,
            Shortcut,
            ClickOpen,
            ClickClose,
        }
    }

    /// <summary>
    /// A null count leaves the saved translations data out entirely rather than empty; both tested
    /// actions set the saved translations tab as the page.
    /// </summary>
    public sealed record SavedTranslationsStatistic(SavedTranslationsStatistic.SavedTranslationsAction Action, int? SavedTranslationsCount) : Statistic
    {
        public enum SavedTranslationsAction
        {
            Delete,
            Retranslate,
            CopyToClipboard,
            RestoreInTranslator,
        }
    }

    /// <summary>
    /// A statistic whose record comes as a JSON payload from outside the app.
    /// </summary>
    public sealed record ExternalStatistic(string Payload, ViewOpenedKind ViewOpenedKind) : ViewTrackingStatistic(ViewOpenedKind);

    public sealed record ClickOutStatistic(string Cid, string UtmMedium, string UtmSource) : Statistic;

    /// <summary>
    /// The OCR languages go as two-letter names joined by commas: fr and de-DE give de,fr.
    /// </summary>
    public sealed record PdfDetectionStatistic(int CharacterCount, IEnumerable<CultureInfo> OcrLanguages, int PageCount) : Statistic;

    public sealed record PdfFileDroppedStatistic : Statistic;

    public sealed record ImageTextDetectionStatistic(int CharacterCount, int ImageWidth, int ImageHeight, float Confidence, CultureInfo OcrLanguage) : Statistic;

    public sealed record DocTransGlossaryStatistic(DocTransGlossaryStatistic.Kind ClickKind) : Statistic
    {
        public enum Kind
        {
            TargetSelect,
            DropdownSelect,
        }
    }

    public sealed record FeedbackSendStatistic(int StarRating, FeedbackTopic FeedbackTopic) : Statistic;

    public sealed record PdfConsentStatistic(PdfConsentStatistic.ConsentType Type, PdfConsentStatistic.ClickedButton Button) : Statistic
    {
        public enum ConsentType
        {
            Modal,
        }

        public enum ClickedButton
        {
            OpenPrivacyPolicy,
            TopAllow,
            TopDiscard,
            TopAllowOption,
            TopClose,
            BottomOpenOption,
            BottomOpenPrivacyPolicy,
            BottomAdvise,
            BottomDiscard,
            BottomDisable,
            BottomClose,
        }
    }

    public sealed record UpdateStatistic(Version From, Version To) : Statistic;

    /// <summary>
    /// All properties are optional; null ones, an empty FileType and a blank DetailedErrorCode
    /// leave their fields unset.
    /// </summary>
    public sealed record DocumentTranslationStatisticData
    {
        public string FileType { get; init; }
        public CultureInfo TargetLanguage { get; init; }
        public long? FileSizeBytes { get; init; }
        public int? TranslatedCharacterCount { get; init; }
        public long? ElapsedTranslationTimeMillis { get; init; }
        public DocumentTranslationGlossaryChoice? GlossaryChoice { get; init; }
        public DocTransStatisticFormality? Formality { get; init; }
        public string DetailedErrorCode { get; init; }
        /// <summary>
        /// Error kinds reach the record as text, with UsageLimitExceeded sent as
        /// freeUserResourceExhausted.
        /// </summary>
        public DocumentTranslationStatisticErrorKind? Error { get; init; }
    }

    public enum OpenMode
    {
        Default,
        Restore,
        ClickOut,
        XmlExToTray,
    }

    /// <summary>
    /// Also gives the record's page for view-tracking statistics, with Quicky giving PageID.Quicky.
    /// </summary>
    public enum ViewOpenedKind
    {
        Translator,
        DocumentTranslation,
        Settings,
        Info,
        Quicky,
        DisabledForeration,
        SizeInfo,
        ExceededSizeInfo,
        UnknownOmniSizeInfo,
        Inactive,
        QuickySettings,
        SettingsShortcut,
        SettingsProxy,
        SavedTranslationsTab,
    }

    public enum ExcludedApplicationStatisticKind
    {
        Available,
        Forbidden,
    }

    public enum DocumentTranslationStatisticKind
    {
        FileTapMenuItem,
        ClickCancel,
        ClickClose,
        ClickDownloadDetails,
        ClickDownloadTranslation,
        ClickGotoSettings,
        ClickRetry,
        ClickSelectFileButton,
        ClickUnlockProLink,
        ClickWhatLink,
        DialogCancel,
        ErrorTapMenuItem,
    }

    public enum DocumentTranslationGlossaryChoice
    {
        Disabled,
        Recommendation,
        Custom,
    }

    public enum DocTransStatisticFormality
    {
        Default,
        Less,
        More,
    }

    public enum DocumentTranslationStatisticErrorKind
    {
        FileSizeTooBig,
        FileSizeZero,
        LanguagesAreEqual,
        NotFound,
        NotSupportedLanguage,
        ProOnly,
        UnsupportedExtension,
        Unspecified,
        UsageLimitExceeded,
        UploadFailed,
        ToManyErrorsInDocument,
        Internal,
        DownloadFailed,
        Unknown,
        MoveOutputDocumentFailed,
        GrpcPermissionDenied,
        TooLargeParagraph,
        PdfEncrypted,
        TooManyCharacters,
        FailedToOpenDocument,
        UnsupportedEncodingDetected,
    }
}
