// Stand-in start: runs the identity server (with its sanctions screening, over TLS trusted for
// Mono while it runs) and the Copilot back end on loopback ports, prints their addresses and
// every request they take, until stopped (Ctrl+C). The account that signs in is screened "Ok".
// Arguments: [client id] [e-mail of the account].
using System;
using System.Threading;

namespace Zenlelio.Services.StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            LoopbackHttpServer.Log = Console.Out;
            string? trustFile = LoopbackCertificate.TrustForMono();
            try
            {
                using var identity = new IdentityServerStandIn(args.Length > 0 ? args[0] : "<production-client-id>");
                using var backend = new CopilotBackendStandIn();
                var account = new StandInAccount { Email = args.Length > 1 ? args[1] : "user@example.org", GivenName = "Stand", FamilyName = "In" };
                identity.Account = account;
                identity.ScreeningResults[account.Subject] = "Ok";
                Console.WriteLine("identity server:  " + identity.OpenIdConfiguration + " (client id " + identity.ClientId + ", account " + account.Email + ")");
                Console.WriteLine("screening:        " + identity.Issuer + "/api/v1/user-screenings/");
                Console.WriteLine("Copilot back end: " + backend.BaseAddress + "/api (configuration " + backend.BaseAddress + "/public/latest/config.json)");
                using var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            finally
            {
                LoopbackCertificate.Untrust(trustFile);
            }
        }
    }
}
