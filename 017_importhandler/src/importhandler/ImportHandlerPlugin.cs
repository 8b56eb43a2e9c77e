/*
 * Registers the import handler with the host: an import file action, two preference pages, a
 * drag-and-drop handler and the PyImport scripting type. getExtensionObject returns the plugin
 * itself for any extension point id, so this one instance serves each interface it implements.
 * When a debugger is attached during service configuration, MediaHandlerRegistryCleanup is added
 * as a startup service. Its StartAsync does nothing, and its StopAsync disposes the shared media
 * handler registry if that registry was initialized.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using calnera.browser;
using calnera.browser.importexport;
using calnera.browser.runtime;
using calnera.browser.ui;
using importhandler.actions;
using importhandler.preferences;
using Microsoft.Extensions.DependencyInjection;
using TeltaTec.Scripting;

namespace importhandler
{
    [Obfuscation(Exclude = true)]
    class ImportHandlerPlugin : IPlugin, IActionProvider, IPreferencePageProvider, IScriptingPlugin, IFileDragDropRequestHandlerPlugin, IServiceProviderPlugin
    {
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        void IActionProvider.registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new importhandler.actions.ImportFileAction());
        }

        void IPreferencePageProvider.registerPreferencePages(PreferencePageRegistry registry)
        {
            registry.registerPreferencePage(new ImportPreferencePageDescriptor());
            registry.registerPreferencePage(new MediaReaderPreferencePageDescriptor());
        }

        void IFileDragDropRequestHandlerPlugin.registerFileDragDropRequestHandler(FileDragDropRegistry registry)
        {
            importhandler.DragDropRequestHandler handler = new DragDropRequestHandler();
            // The handler is initialized before it is registered.
            handler.initializeRequestHandler();
            registry.registerFileDragDropRequestHandler(handler);
        }
        
        Type[] IScriptingPlugin.GetScriptingExtensions()
        {
            // Null here means this plugin attaches no methods to existing script types.
            return null;
        }

        Type[] IScriptingPlugin.GetScriptingTypes()
        {
            return new Type[] { typeof(importhandler.scripting.PyImport) };
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // The cleanup service is registered only when a debugger is attached.
            if (Debugger.IsAttached)
            {
                services.AddSingleton<IStartupService, MediaHandlerRegistryCleanup>();
            }
        }
    }

    class MediaHandlerRegistryCleanup : IStartupService
    {
        public System.Threading.Tasks.Task StartAsync(calnera.ImageAbstraction.IProgressMonitor monitor)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task StopAsync()
        {
            // Disposal is skipped when the registry was never initialized.
            if (ImportExportCore.IsMediaHandlerRegistryInitialized)
            {
                ImportExportCore.MediaHandlerRegistry.Dispose();
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
