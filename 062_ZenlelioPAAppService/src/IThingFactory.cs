/*
 * Declares two ways to obtain an IZenlelioThingBase from the same inputs: a regular thing and a
 * safe-mode one, for a given asset type, client, settings and agent version.
 */
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Quararex;

namespace Zenlelio.PA.App.Service
{
    public interface IThingFactory
    {
        IZenlelioThingBase GetThing(AssetType systemType, ZenlelioClient client, TWX.Shared.AppSettings appSettings, string agentVersion);
        IZenlelioThingBase GetSafeModeThing(AssetType systemType, ZenlelioClient client, TWX.Shared.AppSettings appSettings, string agentVersion);
    }
}
