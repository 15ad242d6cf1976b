/*
 * A/B experiment membership sent with statistics; variants A and B become 1 and 2.
 */
namespace DeepL.Utilities.ABExperimentation
{
    public enum ABVariant
    {
        A,
        B,
    }

    public sealed record Experiment(int Id, ABVariant Variant, int Breakout);
}
