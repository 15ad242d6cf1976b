/*
 * Tests StatisticSender end to end against an in-process gRPC server. The test class is itself the
 * StatisticsService implementation: the constructor starts it on a loopback port chosen by the OS,
 * and Dispose kills it. Push queues each request with its headers and deadline, then replies
 * through the replaceable answer delegate. Sending happens on another thread, so tests wait on
 * ListLogger.WaitFor for the expected log entries before asserting on what was received and
 * logged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DeepL.Models.Routing;
using DeepL.Models.Statistics;
using DeepL.Models.Statistics.Domain;
using DeepL.Pb.Analytics.Windows;
using DeepL.Rpc.Channel;
using DeepL.Rpc.Statistics;
using DeepL.Utilities;
using DeepL.Utilities.Logging;
using DeepL.Utilities.Scheduling;
using Grpc.Core;
using Xunit;

namespace StatisticsClient.Tests
{
    /// <summary>
    /// Keeps what is logged, with the thread that logged it.
    /// </summary>
    internal sealed class ListLogger : ILogger
    {
        /// <summary>
        /// A concurrent queue is used because Log runs on sender threads while the test thread
        /// enumerates the entries.
        /// </summary>
        private readonly ConcurrentQueue<(Severity Severity, string Template, object[] Values, string Thread)> entries = new();

        public void Log(Severity severity, string messageTemplate, params object[] propertyValues) =>
            entries.Enqueue((severity, messageTemplate, propertyValues, Thread.CurrentThread.Name));

        /// <summary>
        /// A timeout does not fail the call. It returns whatever matched so far, so callers must
        /// check the count or use Single to catch a shortfall.
        /// </summary>
        public List<(Severity Severity, string Template, object[] Values, string Thread)> WaitFor(string template, int count = 1)
        {
            SpinWait.SpinUntil(() => entries.Count(e => e.Template == template) >= count, TimeSpan.FromSeconds(5));
            return entries.Where(e => e.Template == template).ToList();
        }
    }

    /// <summary>
    /// Each test serves the statistics service itself on a free port of 127.0.0.1 and keeps what it receives.
    /// </summary>
    public sealed class StatisticSenderTests : StatisticsService.StatisticsServiceBase, IDisposable
    {
        private const string failedTemplate = "SendStatistic failed with {StatusCode}: {Exception}";
        /// <summary>
        /// A single shared instance is sent by several tests, and twice within one test.
        /// </summary>
        private static readonly Statistic copy = new CopyStatistic { ClientInformation = new ClientInformation() };
        private readonly ConcurrentQueue<(WindowsStatistic Record, Metadata Headers, DateTime Deadline)> received = new();
        private readonly ListLogger logger = new();
        private readonly Server server;
        /// <summary>
        /// By default every push is accepted. Push reads this delegate on each call, so a test must
        /// replace it before sending anything.
        /// </summary>
        private Func<WindowsStatistic, ServerCallContext, Task<PushResponse>> answer =
            (record, context) => Task.FromResult(new PushResponse { Code = ResponseCode.Accepted });

        public StatisticSenderTests()
        {
            server = new Server
            {
                Services = { StatisticsService.BindService(this) },
                Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) },
            };
            server.Start();
        }

        public override Task<PushResponse> Push(WindowsStatistic request, ServerCallContext context)
        {
            received.Enqueue((request, context.RequestHeaders, context.Deadline));
            return answer(request, context);
        }

        /// <summary>
        /// Passing a port points the sender at that port instead of this server. The x-client
        /// header is what the first test expects to arrive at the server.
        /// </summary>
        private StatisticSender CreateSender(int? port = null) => new(
            new DateTimeSource(),
            new Lazy<IMetadataProvider>(() => new MetadataProvider(new Metadata { { "x-client", "tests" } })),
            new ChannelFactory(),
            new Router(new Routes($"http://127.0.0.1:{port ?? server.Ports.Single().BoundPort}")),
            new DedicatedThreadSchedulerFactory(),
            new GrpcProxyInitializer(),
            new GrpcLogger(logger),
            logger);

        /// <summary>
        /// KillAsync cancels calls still running in a handler rather than waiting for them. Without
        /// it, calls blocked forever by the dispose test would hang cleanup.
        /// </summary>
        public void Dispose() => server.KillAsync().Wait();

        [Fact]
        public void SendsRecordWithHeadersAndDeadlineOnItsOwnThreadAndLogsTheReply()
        {
            // Copy events are accepted and every other event is rejected with details. The two
            // sends below therefore produce one reply of each kind.
            answer = (record, context) => Task.FromResult(record.EventId == EventID.Copy
                ? new PushResponse { Code = ResponseCode.Accepted }
                : new PushResponse { Code = ResponseCode.InvalidArgument, InvalidMessageDetails = "no event" });
            List<(Severity Severity, string Template, object[] Values, string Thread)> replies;
            using (var sender = CreateSender())
            {
                sender.SendStatistic(copy);
                sender.SendStatistic(new ExternalStatistic("{}", ViewOpenedKind.Info) { ClientInformation = new ClientInformation() });
                // The wait happens inside the using block so that both replies are logged before
                // disposal can cancel the calls.
                replies = logger.WaitFor("SendStatistic returned {Code}: {Message}", 2);
            }

            var sent = received.Single(r => r.Record.EventId == EventID.Copy);
            Assert.Equal("tests", sent.Headers.GetValue("x-client"));
            // Because the lower and upper bounds are taken after the send, the deadline is checked
            // against a window rather than an exact value.
            Assert.InRange(sent.Deadline, DateTime.UtcNow.AddSeconds(5), DateTime.UtcNow.AddSeconds(11));
            Assert.All(logger.WaitFor("Sending Statistic of Type {StatisticType}", 2), e => Assert.Equal("StatisticSender", e.Thread));
            // An accepted reply carries no details, so protobuf's empty-string default is what
            // gets logged.
            Assert.Contains(replies, e => e.Severity == Severity.Information && e.Values.SequenceEqual(new object[] { ResponseCode.Accepted, "" }));
            Assert.Contains(replies, e => e.Severity == Severity.Warning && e.Values.SequenceEqual(new object[] { ResponseCode.InvalidArgument, "no event" }));
        }

        [Fact]
        public void DropsStatisticWithoutMapping()
        {
            var statistic = new UnmappedStatistic { ClientInformation = new ClientInformation() };

            // This confirms that the mapper really returns null. The test then covers the drop
            // path rather than a mapping exception.
            Assert.Null(new StatisticMapper().Map(statistic));
            using (var sender = CreateSender())
            {
                sender.SendStatistic(statistic);
                Assert.Equal(Severity.Error, logger.WaitFor("Unknown Statistic {Statistic}").Single().Severity);
            }

            Assert.Empty(received);
        }

        [Fact]
        public void LogsMappingFailureAndSendsNothing()
        {
            using (var sender = CreateSender())
            {
                // 99 is cast into OpenMode, and mapping is expected to throw
                // ArgumentOutOfRangeException. The exception is logged as the first template
                // value.
                sender.SendStatistic(new OpenedStatistic((OpenMode)99, null, TimeSpan.Zero) { ClientInformation = new ClientInformation() });
                Assert.IsType<ArgumentOutOfRangeException>(logger.WaitFor("Create Statistic failed: {Exception}").Single().Values[0]);
            }

            Assert.Empty(received);
        }

        [Fact]
        public void UnreachableServerIsLoggedAsWarning()
        {
            // Binding to port 0 and then stopping the listener yields a port with nothing
            // listening on it. The connection attempt should then end in Unavailable.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var sender = CreateSender(closedPort))
            {
                sender.SendStatistic(copy);
                var failure = logger.WaitFor(failedTemplate).Single();
                Assert.Equal((Severity.Warning, (object)StatusCode.Unavailable), (failure.Severity, failure.Values[0]));
            }
        }

        [Fact]
        public void DisposeCancelsEverySendInFlight()
        {
            // The handler only finishes when the call's cancellation token fires, so each send
            // stays in flight.
            answer = async (record, context) =>
            {
                await Task.Delay(Timeout.Infinite, context.CancellationToken);
                return null;
            };
            var sender = CreateSender();
            sender.SendStatistic(copy);
            sender.SendStatistic(copy);
            // Both requests must reach the server before Dispose, so that both are cancelled
            // mid-call.
            SpinWait.SpinUntil(() => received.Count == 2, TimeSpan.FromSeconds(5));

            sender.Dispose();

            var failures = logger.WaitFor(failedTemplate, 2);
            Assert.Equal(2, failures.Count);
            // Cancellation on dispose is logged as Error, whereas an unreachable server is logged
            // as Warning.
            Assert.All(failures, f => Assert.Equal((Severity.Error, (object)StatusCode.Cancelled), (f.Severity, f.Values[0])));
        }
    }
}
