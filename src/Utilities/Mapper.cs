/*
 * Base for one-way conversions; subclasses implement Map from TIn to TOut.
 */
namespace DeepL.Utilities
{
    public abstract class Mapper<TIn, TOut>
    {
        public abstract TOut Map(TIn value);
    }
}
