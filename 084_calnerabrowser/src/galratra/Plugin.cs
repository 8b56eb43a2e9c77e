/*
 * Connects the hub integration to the browser host: it hands itself out for every extension point,
 * registers the hub service in dependency injection, copies the credential-store preference, adds
 * a preference page, and places hub download and upload entries in menus. Images can be opened and
 * saved from the File menu and analyses opened there; analysis objects can be imported from both
 * the Objects menu and the object dialog. Pipeline import goes into the analysis panel's context
 * menu, and only in the Pro product.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using static calnera.Browser;

namespace calnera.browser.galratra
{
    public class Plugin : IPlugin, IActionProvider, IPreferencePageProvider, IMenuToolbarProvider, IServiceProviderPlugin
    {
        /// <summary>
        /// Returns the same instance for every extension point id, so the host reaches whichever of
        /// the implemented interfaces it needs through this one object.
        /// </summary>
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }
        public void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services)
        {
            // A singleton, so every consumer that resolves IGalraTraService from this container
            // shares one GalraTraService.
            services.AddSingleton<IGalraTraService, GalraTraService>();
        }

        public void registerActions(ActionManager actionManager)
        {
            // Copies the credential-store setting into the "galratra" preference node when
            // actions are registered.
            PreferencesService.getPreferencesRootNode("galratra").setBoolean("UseCredentialManager", VisiomHubPreferences.UseWindowsCredentialManager);
        }

        public void registerPreferencePages(calnera.browser.PreferencePageRegistry registry)
        {
            registry.registerPreferencePage(new ConfigurationPreferenceDescriptor());
        }

        void IMenuToolbarProvider.RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
        {
            // A location is a menu or toolbar id plus a path of group names inside it; here the
            // image open and save entries go under File.
            var openImageMenuLocation = new MenuToolbarLocation("mainmenu", new string[] { "File", "Open2" });
            var saveImageLocation = new MenuToolbarLocation("mainmenu", new string[] { "File", "Save2" });

            var openPipelineMenuLocation = new MenuToolbarLocation("analysisPanel.contextMenu", new string[] { "importExport" });

            var downloadImageMenuEntry = new DownloadDialogMenuEntry(AssetType.Picture, "GalraTra.DownloadImageMenuEntry", "Open Image from calnera Hub");
            var uploadImageMenuEntry = new UploadDialogMenuEntry(AssetType.Picture, "GalraTra.UploadImageMenuEntry", "Save Image to calnera Hub");
            var downloadPipelinesMenuEntry = new DownloadDialogMenuEntry(AssetType.Pipeline, "GalraTra.DownloadPipelineMenuEntry", "Import pipeline from calnera Hub...");

            var downloadAnalysisMenuLocation = new MenuToolbarLocation("mainmenu", new string[] { "File", "Open2" });
            var downloadAnalysisMenuEntry = new DownloadDialogMenuEntry(AssetType.Analysis, "GalraTra.DownloadAnalysisMenuEntry", "Open Analysis from calnera Hub");

            var importAnalysisObjectsLocation = new MenuToolbarLocation("objectDialog.importExport", new string[] { "importExportGeneral" });
            // Separate entry objects are created for analysis-object import, so the object dialog
            // and the Objects menu each get their own instance.
            var downloadAnalysisObjectsMenuEntry = new DownloadDialogMenuEntry(AssetType.AnalysisObject, "GalraTra.DownloadAnalysisMenuEntry", "Import Analysis Objects from calnera Hub");


            var downloadAnalysisObjectsMenuLocation = new MenuToolbarLocation("mainmenu", new string[] { "Objects", "ImportExport2" });
            var downloadAnalysisObjectsMenuObjectsEntry = new DownloadDialogMenuEntry(AssetType.AnalysisObject, "GalraTra.DownloadAnalysisMenuEntry", "Import Analysis Objects from calnera Hub");

            menuToolbarRegistry.AddEntry(openImageMenuLocation, downloadImageMenuEntry);

            // Pipeline import is added only when Product.IsPro is true; every other entry is added
            // unconditionally.
            if (Product.IsPro)
            {
                menuToolbarRegistry.AddEntry(openPipelineMenuLocation, downloadPipelinesMenuEntry);
            }

            menuToolbarRegistry.AddEntry(saveImageLocation, uploadImageMenuEntry);
            menuToolbarRegistry.AddEntry(downloadAnalysisMenuLocation, downloadAnalysisMenuEntry);
            menuToolbarRegistry.AddEntry(downloadAnalysisObjectsMenuLocation, downloadAnalysisObjectsMenuObjectsEntry);
            menuToolbarRegistry.AddEntry(importAnalysisObjectsLocation, downloadAnalysisObjectsMenuEntry);
        }

        /// <summary>
        /// Intentionally empty; this plugin adds entries only and registers no menu or toolbar
        /// manager.
        /// </summary>
        void IMenuToolbarProvider.RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry)
        {
        }
    }
}
