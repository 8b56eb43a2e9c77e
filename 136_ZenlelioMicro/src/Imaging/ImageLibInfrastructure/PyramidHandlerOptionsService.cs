/*
 * Pyramid handler options backed by the ISimpleOptionsService that is read from
 * ApplicationServiceProvider.Instance at construction, so that service must already be registered;
 * saving limits does nothing.
 */
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging.ImageLibInfrastructure
{
    internal class PyramidHandlerOptionsService : PyramidHandlerOptionsServiceBase
    {
        public PyramidHandlerOptionsService()
            : base(ApplicationServiceProvider.Instance.GetService<ISimpleOptionsService>())
        {
        }

        protected override void SaveCurrentValuesToOptionsCore(string limitsString)
        {
            // NO-OP; use member options instead
        }
    }
}
