/*
 * Returns the Routes given at construction, which never change afterwards.
 */
namespace DeepL.Models.Routing
{
    public sealed class Router : IRouter
    {
        public Router(Routes routes) => Routes = routes;

        public Routes Routes { get; }
    }
}
