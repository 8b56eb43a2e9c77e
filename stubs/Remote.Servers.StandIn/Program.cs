// Stand-in start: runs the hub (ElnoNo REST), aggregation, AI model registry, cloud and Docker
// engine stand-ins on loopback ports, prints their addresses and every call they take, until
// stopped (Ctrl+C). Arguments: [hub user] [hub password] [registry API key] [cloud access token].
using System;
using System.Threading;

namespace Remote.Servers.StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(int i, string value) => args.Length > i ? args[i] : value;
            LoopbackJsonServer.Log = Console.Out;
            using (var hub = new ElnoNoServerStandIn())
            using (var aggregation = new AggregationServerStandIn())
            using (var registry = new AiModelRegistryStandIn(Arg(2, "key")))
            using (var cloud = new CalneraCloudStandIn(Arg(3, "token")))
            using (var docker = new DockerEngineStandIn())
            {
                hub.Accounts[Arg(0, "user")] = Arg(1, "password");
                Console.WriteLine("hub (ElnoNo REST): " + hub.BaseAddress + " (account " + Arg(0, "user") + ")");
                Console.WriteLine("aggregation:       " + aggregation.BaseAddress);
                Console.WriteLine("AI model registry: " + registry.BaseAddress + " (API key " + registry.ApiKey + ")");
                Console.WriteLine("cloud:             " + cloud.BaseAddress + " (access token " + cloud.AccessToken + ")");
                Console.WriteLine("Docker engine:     " + docker.BaseAddress);
                using (var stop = new ManualResetEventSlim())
                {
                    Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                    stop.Wait();
                }
            }
        }
    }
}
