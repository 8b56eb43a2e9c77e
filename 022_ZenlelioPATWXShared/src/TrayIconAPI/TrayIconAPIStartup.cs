/*
 * OWIN startup that maps SignalR hubs, allows cross-origin requests from any origin, and returns
 * detailed hub errors to clients.
 */
using Microsoft.Owin.Cors;
using Owin;
using Microsoft.AspNet.SignalR;

namespace Zenlelio.PA.TWX.Shared.TrayIconAPI
{
    public class TrayIconAPIStartup
    {
        public void Configuration(IAppBuilder app)
        {
            app.UseCors(CorsOptions.AllowAll);
            var config = new HubConfiguration {EnableDetailedErrors = true};
            // The global resolver is replaced before mapping, so hubs are resolved by a fresh
            // default resolver.
            GlobalHost.DependencyResolver = new DefaultDependencyResolver();
            app.MapSignalR(config);

        }
    }
}
