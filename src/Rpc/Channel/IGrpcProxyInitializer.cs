using System;
using System.Runtime.InteropServices;

namespace DeepL.Rpc.Channel
{
    public interface IGrpcProxyInitializer
    {
        void Initialize();
    }

    /// <summary>
    /// gRPC's native core takes its proxy from the grpc_proxy variable of the process environment
    /// when a channel is made. No proxy is set by default.
    /// </summary>
    public sealed class GrpcProxyInitializer : IGrpcProxyInitializer
    {
        private readonly string proxyUrl;

        public GrpcProxyInitializer(string proxyUrl = null) => this.proxyUrl = proxyUrl;

        public void Initialize()
        {
            if (string.IsNullOrEmpty(proxyUrl))
            {
                return;
            }

            Environment.SetEnvironmentVariable("grpc_proxy", proxyUrl);
            // Outside Windows the runtime keeps its own copy of the environment, which native code
            // does not read.
            if (!OperatingSystem.IsWindows())
            {
                setenv("grpc_proxy", proxyUrl, 1);
            }
        }

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);
    }
}
