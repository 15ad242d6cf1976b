using System;
using Grpc.Core;

namespace DeepL.Rpc.Channel
{
    public interface IChannelFactory
    {
        Grpc.Core.Channel CreateChannel(string url);
    }

    /// <summary>
    /// Makes a channel to the URL's host and port: TLS for https, insecure for http.
    /// </summary>
    public sealed class ChannelFactory : IChannelFactory
    {
        public Grpc.Core.Channel CreateChannel(string url)
        {
            var uri = new Uri(url);
            var credentials = uri.Scheme == Uri.UriSchemeHttps ? new SslCredentials() : ChannelCredentials.Insecure;
            return new Grpc.Core.Channel(uri.Host, uri.Port, credentials);
        }
    }
}
