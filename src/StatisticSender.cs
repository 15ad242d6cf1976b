using System;
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using DeepL.Models.Routing;
using DeepL.Models.Statistics;
using DeepL.Pb.Analytics.Windows;
using DeepL.Rpc.Channel;
using DeepL.Utilities;
using DeepL.Utilities.Extensions;
using DeepL.Utilities.Logging;
using DeepL.Utilities.Scheduling;
using Grpc.Core;

namespace DeepL.Rpc.Statistics
{
    /// <summary>
    /// This class sends statistics using the <see cref="StatisticsService"/> via gRPC protocol.
    /// </summary>
    internal sealed class StatisticSender : GrpcClientBase<StatisticsService.StatisticsServiceClient>, IStatisticSender
    {
        /// <summary>
        /// The deadline for a single <see cref="WindowsStatistic"/> request.
        /// We wait shortly and accept that a statistic gets lost.
        /// This is preferable to having running requests that do not get cancelled when the application closes.
        /// </summary>
        private const int statisticDeadlineSeconds = 10;

        private readonly IScheduler scheduler;
        private ILogger Logger { get; }
        private readonly StatisticMapper statisticMapper = new();

        private readonly ConcurrentDictionary<CancellationTokenSource, CancellationTokenSource> sendCancelTokens = new();

        public StatisticSender(
            IDateTimeSource dateTimeSource,
            Lazy<IMetadataProvider> metadataProvider,
            IChannelFactory channelFactory,
            IRouter router,
            ICreateSchedulerWithDedicatedThread schedulerFactory,
            IGrpcProxyInitializer grpcProxyInitializer,
            IGrpcLogger grpcLogger,
            ILogger logger)
            : base(
                channel => new StatisticsService.StatisticsServiceClient(channel),
                router.Routes.StatisticsUrl,
                dateTimeSource,
                metadataProvider,
                channelFactory,
                grpcProxyInitializer,
                grpcLogger,
                logger)
        {
            Logger = logger;
            scheduler = schedulerFactory.CreateSchedulerWithDedicatedThread("StatisticSender", ThreadPriority.BelowNormal, enableTimer: true);
            // Sets the 10 second deadline that GetDeadline applies to each push, so an unanswered
            // request is dropped instead of outliving the application.
            Timeout = TimeSpan.FromSeconds(statisticDeadlineSeconds);
        }

        /// <summary>
        /// Sends the given statistic asynchronously.
        /// All exceptions are handled.
        /// </summary>
        public void SendStatistic(Models.Statistics.Statistic statistic)
        {
            // Returns at once. The mapping and the network call run later on the dedicated
            // below-normal thread, so the caller never waits for them.
            scheduler.ScheduleAsync(() => ScheduledSendStatistic(statistic));
        }

        /// <summary>
        /// Responsible for the scheduled sending of the statistic.
        /// Creates the statistic to be sent and calls <see cref="SendStatistic(WindowsStatistic,CancellationToken)"/>.
        /// </summary>
        private async Task ScheduledSendStatistic(Models.Statistics.Statistic statistic)
        {
            WindowsStatistic statisticRpc;

            try
            {
                statisticRpc = statisticMapper.Map(statistic);
            }
            catch (Exception e)
            {
                Logger.Error("Create Statistic failed: {Exception}", e);
                return;
            }

            // A null result from the mapper means it has no wire mapping for this statistic type,
            // so nothing is sent.
            if (statisticRpc == null)
            {
                Logger.Error("Unknown Statistic {Statistic}", statistic);
                return;
            }

            Logger.Debug("Sending Statistic of Type {StatisticType}", statistic.GetType().FullName);

            // The token is registered before the call starts so that a Dispose running in parallel
            // can cancel this request.
            var cancellationTokenSource = new CancellationTokenSource();
            sendCancelTokens[cancellationTokenSource] = cancellationTokenSource;
            try
            {
                await SendStatistic(statisticRpc, cancellationTokenSource.Token);
            }
            catch (RpcException e) when (e.StatusCode == StatusCode.DeadlineExceeded ||
                                         e.StatusCode == StatusCode.Unavailable && e.Status.Detail == "failed to connect to all addresses")
            {
                Logger.Warning("SendStatistic failed with {StatusCode}: {Exception}", e.StatusCode, e);
            }
            catch (RpcException e)
            {
                Logger.Error("SendStatistic failed with {StatusCode}: {Exception}", e.StatusCode, e);
            }
            catch (Exception e)
            {
                Logger.Warning("Send Statistic failed: {Exception}", e);
            }
            finally
            {
                // Removes the entry so the dictionary only holds sends still in flight. Each send is
                // keyed by its own token, so equal statistics sent at once keep separate entries.
                sendCancelTokens.TryRemove(cancellationTokenSource, out _);
            }
        }

        /// <summary>
        /// Responsible for the sending of the gRPC message to the server.
        /// </summary>
        private async Task SendStatistic(WindowsStatistic statistic, CancellationToken cancellationToken)
        {
            var response = await Client.PushAsync(statistic, Metadata, GetDeadline(), cancellationToken);

            // Only Accepted is logged as information. InvalidArgument and any unknown code are
            // logged as warnings.
            var severity = response.Code switch
            {
                ResponseCode.Accepted => Severity.Information,
                ResponseCode.InvalidArgument => Severity.Warning,
                _ => Severity.Warning,
            };
            Logger.Log(severity, "SendStatistic returned {Code}: {Message}", response.Code, response.InvalidMessageDetails);
        }

        public override void Dispose()
        {
            try
            {
                // Pending requests are cancelled before the scheduler is disposed, and the base
                // dispose in finally runs even if this step throws.
                TryCancelRunningRequests();
                if (scheduler is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            finally
            {
                base.Dispose();
            }
        }

        private void TryCancelRunningRequests()
        {
            try
            {
                // Enumerating a ConcurrentDictionary while other threads change it does not throw,
                // but entries added during the loop may be missed.
                foreach (var cancellationTokenSource in sendCancelTokens.Values)
                {
                    cancellationTokenSource.Cancel();
                }
            }
            catch (Exception e)
            {
                Logger.Warning("Could not cancel send statistic: {Exception}", e);
            }
        }
    }
}
