/*
 * Plugin entry point that returns itself for every extension point and registers its services,
 * action and view panel. The authentication and cloud services are added as singletons. The
 * training action is registered only in the pro product, guarded by an enabler built with the
 * object override and object modification flags. The home screen panel is registered
 * unconditionally.
 */
using Microsoft.Extensions.DependencyInjection;

using static calnera.Browser;
using static calnera.BrowserUI;
using calnera.browser;
using calnera.browser.cloud;
using calnera.browser.runtime;
using calnera.ImageAbstraction;

using AITrainings.ariviscloud;
using AITrainings.actions;


namespace AITrainings {
  public class Plugin : IPlugin, IActionProvider, IViewPanelProvider, IServiceProviderPlugin {
    /// <summary>
    /// Ignores the id and returns this instance for every extension point.
    /// </summary>
    public object getExtensionObject(string extensionPointId){
      return this;
    }

    public void ConfigureServices (IServiceCollection services) {
      services.AddSingleton<IAuthenticationSupport, AuthenticationSupport>();
      services.AddSingleton<ICalneraCloudService, CalneraCloudService>();
    }

    public void registerActions(ActionManager actionManager) {
      if(Product.IsPro) {
        actionManager.addAction(new OpenAITrainingsAction(), new WritableDocumentAndDataAvailableActionEnabler (Modifications.ObjectOverride | Modifications.ObjectModification));
      }
    }

    public void registerViewPanels(ViewPanelRegistry registry) {
      registry.registerPanel(new AITrainingFormsDescriptor());
    }
  }
}
