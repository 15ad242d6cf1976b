/*
 * A width and height pair, compared by value as a record.
 */
namespace DeepL.Utilities.Geometry
{
    public sealed record Size(int Width, int Height);
}
