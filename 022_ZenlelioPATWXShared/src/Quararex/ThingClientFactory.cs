/*
 * Creates a thing client around whichever connected client the manager holds when Create is
 * called.
 */
using System;
using System.IO.Abstractions;
using Newtonsoft.Json;
using Zenlelio.PA.TWX.Shared.Domain.Services.Quararex;

namespace Zenlelio.PA.TWX.Shared.Quararex
{
    public class ThingClientFactory : IThingClientFactory
    {
        private readonly IZenlelioClientManager _zenlelioClientManager;
        
        public ThingClientFactory(IZenlelioClientManager zenlelioClientManager)
        {
            _zenlelioClientManager = zenlelioClientManager ?? throw new ArgumentNullException(nameof(zenlelioClientManager));
        }

        public IThingClient Create()
        {
            // If no client has been set yet, the returned wrapper holds null. It then reports
            // CanOperate as false and throws on every invoke.
            return new ThingClient(_zenlelioClientManager.GetClient());
        }
    }
}
