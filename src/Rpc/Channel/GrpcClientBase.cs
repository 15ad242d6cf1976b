using System;
using DeepL.Utilities;
using DeepL.Utilities.Logging;
using Grpc.Core;

namespace DeepL.Rpc.Channel
{
    /// <summary>
    /// Owns the channel to one gRPC service and the client on it.
    /// </summary>
    public abstract class GrpcClientBase<TClient> : IDisposable
    {
        private readonly IDateTimeSource dateTimeSource;
        private readonly Lazy<IMetadataProvider> metadataProvider;
        private readonly Grpc.Core.Channel channel;

        protected GrpcClientBase(
            Func<Grpc.Core.Channel, TClient> clientFactory,
            string url,
            IDateTimeSource dateTimeSource,
            Lazy<IMetadataProvider> metadataProvider,
            IChannelFactory channelFactory,
            IGrpcProxyInitializer grpcProxyInitializer,
            IGrpcLogger grpcLogger,
            ILogger logger)
        {
            this.dateTimeSource = dateTimeSource;
            this.metadataProvider = metadataProvider;
            // gRPC reads its logger and the proxy when the channel is made, so both come first.
            GrpcEnvironment.SetLogger(grpcLogger);
            grpcProxyInitializer.Initialize();
            channel = channelFactory.CreateChannel(url);
            Client = clientFactory(channel);
            logger.Debug("Created gRPC channel to {Url}", url);
        }

        protected TClient Client { get; }

        /// <summary>
        /// The headers sent with each call.
        /// </summary>
        protected Metadata Metadata => metadataProvider.Value.Metadata;

        protected TimeSpan Timeout { get; set; }

        protected DateTime GetDeadline() => dateTimeSource.UtcNow + Timeout;

        public virtual void Dispose() => channel.ShutdownAsync().Wait();
    }
}
