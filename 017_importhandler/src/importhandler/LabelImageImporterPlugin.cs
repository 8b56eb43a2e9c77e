/*
 * Plugin, enabled only with the ObjectStore feature, that adds the labeled-image scripting API and
 * the import-objects action. PyDocumentExtension's methods are attached to the existing document
 * script type, while the module, the export info class and the three constant classes are exposed
 * as new script types. The action is enabled through DataAvailableActionEnabler.
 */
using System;
using System.Reflection;
using calnera.browser;
using calnera.browser.Import.Scripting;
using calnera.browser.runtime;
using importhandler.actions;
using TeltaTec.Scripting;

namespace importhandler
{
    [Obfuscation(Exclude = true)]
    [PluginFeature(Features.ObjectStore)]
    class LabelImageImporterPlugin : IPlugin, IActionProvider, IScriptingPlugin
    {
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        public Type[] GetScriptingExtensions()
        {
            return new Type[] { typeof(PyDocumentExtension) };
        }

        public Type[] GetScriptingTypes()
        {
            return new Type[] { typeof(PyModule_calnera_import), typeof(PyConversionMode), typeof(PyLabeledImageExportInfo), typeof(PyLabeledImageFileFormat),
                                typeof(PyRegionExportMode)                            
           };                       
        }

        void IActionProvider.registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new ImportObjectsAction(), new DataAvailableActionEnabler());
        }
    }
}
