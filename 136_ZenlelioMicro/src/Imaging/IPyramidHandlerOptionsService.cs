using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>The service that keeps the pyramid handler's limits and its on/off option.</summary>
    public interface IPyramidHandlerOptionsService : IPyramidHandlerOptionsReader, IPyramidHandlerOptionsWriter, IService
    {
    }
}
