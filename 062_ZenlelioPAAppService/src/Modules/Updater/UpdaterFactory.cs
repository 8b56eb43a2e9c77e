/*
 * Builds an updater for a requested UpdaterTypes value, handing each one a share of the
 * dependencies injected here; a new instance is created on every call.
 */
namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class UpdaterFactory : IUpdaterFactory
    {
        private readonly IOTACInstaller _configurationInstaller;
        private readonly IOTACValidator _otacValidator;
        private readonly IVersionHelper _versionHelper;
        private readonly IOTACPackageExtractor _otacPackageExtractor;
        public UpdaterFactory(IOTACInstaller configurationInstaller, IOTACValidator otacValidator, IVersionHelper versionHelper, IOTACPackageExtractor otacPackageExtractor)
        {
            _configurationInstaller = configurationInstaller;
            _otacValidator = otacValidator;
            _versionHelper = versionHelper;
            _otacPackageExtractor = otacPackageExtractor;
        }

        public IUpdater Create(UpdaterTypes updaterType)
        {
            switch (updaterType)
            {
                case UpdaterTypes.OTAC_UPDATER: return new OTACUpdater(_configurationInstaller, _otacPackageExtractor, _otacValidator);
                case UpdaterTypes.AGENT_SOFTWARE_UPDATER: return new AgentUpdater(_versionHelper);
                default:
                    // Any value without a case, such as one added to UpdaterTypes later, ends in
                    // InvalidUpdaterTypeException rather than a null updater.
                    throw new InvalidUpdaterTypeException($"Unknown UpdaterType provided '{updaterType}'");
            }
        }
    }
}
