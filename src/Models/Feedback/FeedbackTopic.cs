/*
 * Feedback topics; the mapper tests send DocTranslation as DocumentTranslation.
 */
namespace DeepL.Models.Feedback
{
    public enum FeedbackTopic
    {
        Translations,
        Comparison,
        DocTranslation,
    }
}
