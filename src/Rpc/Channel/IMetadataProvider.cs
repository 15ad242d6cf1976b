/*
 * Supplies the gRPC call headers; MetadataProvider returns the Metadata given at construction,
 * unchanged.
 */
using Grpc.Core;

namespace DeepL.Rpc.Channel
{
    public interface IMetadataProvider
    {
        Metadata Metadata { get; }
    }

    public sealed class MetadataProvider : IMetadataProvider
    {
        public MetadataProvider(Metadata metadata) => Metadata = metadata;

        public Metadata Metadata { get; }
    }
}
