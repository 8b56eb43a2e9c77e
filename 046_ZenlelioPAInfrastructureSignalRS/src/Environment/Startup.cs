/*
 * OWIN startup for the hub server: it allows cross-origin requests from any origin and maps
 * SignalR with detailed errors, using the global dependency resolver.
 */
using Microsoft.AspNet.SignalR;
using Owin;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Environment
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.UseCors(Microsoft.Owin.Cors.CorsOptions.AllowAll);

            var hubConfiguration = new HubConfiguration
            {
                EnableDetailedErrors = true, Resolver = GlobalHost.DependencyResolver,
                
            };

            app.MapSignalR(hubConfiguration);
        }
    }
}
