/*
 * Declares one asynchronous operation that acts on a given thing.
 */
using System.Threading.Tasks;
using Zenlelio.PA.TWX.Shared;

namespace Zenlelio.PA.App.Service
{
    public interface ISafeModeHandler
    {
        Task Handle(IZenlelioThingBase thing);
    }
}
