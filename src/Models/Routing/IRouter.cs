/*
 * Server addresses are read through IRouter; Routes holds only the statistics URL.
 */
namespace DeepL.Models.Routing
{
    public interface IRouter
    {
        Routes Routes { get; }
    }

    public sealed record Routes(string StatisticsUrl);
}
