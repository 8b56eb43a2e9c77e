using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging.Diagnostics
{
    /// <summary>
    /// Defines an image statistic provider service.
    /// </summary>
    /// <seealso cref="Zenlelio.Micro.Interfaces.IService" />
    public interface IImageStatisticProviderService : IService
    {
        /// <summary>
        /// Installs all providers. 
        /// </summary>
        void Install();
    }

}
