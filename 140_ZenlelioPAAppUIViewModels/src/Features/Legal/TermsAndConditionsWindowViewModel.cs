/*
 * Window view model that shows the legal-information settings content, pushing the injected
 * TermsAndConditionsContentViewModel into the window on first load.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    [RegisterAs(InjectionType.Singleton, typeof(TermsAndConditionsWindowViewModel))]
    public class TermsAndConditionsWindowViewModel : WindowViewModel
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger(nameof(TermsAndConditionsWindowViewModel));

        public TermsAndConditionsContentViewModel ContentModel { get; }

        public TermsAndConditionsWindowViewModel(ILoader loader, IWindowService windowService,
            TermsAndConditionsContentViewModel contentModel) : base(loader, windowService)
        {
            ContentModel = contentModel;
        }

        /// <summary>
        /// Only the first load pushes the content, so reloading does not push the same view model
        /// again. An exception from PushContent is logged and reported as a false result instead of
        /// being thrown.
        /// </summary>
        public override Task<bool> LoadAsync(bool firstTime)
        {
            try
            {
                if (firstTime)
                {
                    PushContent(ContentModel);
                }

                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load content");
                return Task.FromResult(false);
            }
        }
    }
}
