// Stand-in for the statistics server, which is not part of this project. It serves
// StatisticsService.Push on 127.0.0.1 at the port given as its argument, prints each record it
// receives as one JSON line, and answers from the record: InvalidArgument for an undefined event
// or a missing instance id, else Accepted.
using System;
using System.Threading;
using System.Threading.Tasks;
using DeepL.Pb.Analytics.Windows;
using Google.Protobuf;
using Grpc.Core;

namespace StatisticsServer
{
    internal sealed class Program : StatisticsService.StatisticsServiceBase
    {
        private static void Main(string[] args)
        {
            var server = new Server
            {
                Services = { StatisticsService.BindService(new Program()) },
                Ports = { new ServerPort("127.0.0.1", int.Parse(args[0]), ServerCredentials.Insecure) },
            };
            server.Start();
            Console.WriteLine($"Statistics stand-in listening on 127.0.0.1:{args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public override Task<PushResponse> Push(WindowsStatistic request, ServerCallContext context)
        {
            Console.WriteLine(JsonFormatter.Default.Format(request));
            var reason = request.EventId == EventID.Undefined ? "event id is undefined"
                : request.InstanceId.Length == 0 ? "instance id is empty"
                : null;
            return Task.FromResult(reason == null
                ? new PushResponse { Code = ResponseCode.Accepted }
                : new PushResponse { Code = ResponseCode.InvalidArgument, InvalidMessageDetails = reason });
        }
    }
}
