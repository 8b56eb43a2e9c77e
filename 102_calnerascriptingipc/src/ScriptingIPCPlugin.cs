/*
 * Registers the plugin with the host. It hands itself out for every extension point and lists the
 * Python-facing API types. It also adds one singleton IScriptingSupport, built by
 * ScriptingSupportForIPC.Create, to the service collection.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.runtime;
using calnera.scripting.ipc.jobs;
using calnera.scripting.ipc.logging;
using calnera.scripting.ipc.pythonenvironment;
using calnera.scripting.ipc.start;
using calnera.scripting.ipc.start.callvision4d;
using calnera.scripting.ipc.start.callvision4d.fromreflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using TeltaTec.Scripting;
using TeltaTec.Scripting.Debugging;
using TeltaTec.Scripting.PythonEnvironment;
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using Environment = System.Environment;

namespace calnera.scripting.ipc
{
    public class ScriptingIPCPlugin : IPlugin, IScriptingPlugin, IServiceProviderPlugin
    {
        /// <summary>
        /// Returns the same instance whatever extensionPointId is asked for, so every extension
        /// point is served by this one object.
        /// </summary>
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        Type[] IScriptingPlugin.GetScriptingTypes()
        {
            return new Type[]
            {
                typeof(api.PyModule_calnera_core),
                typeof(api.Document),
                typeof(api.ImageSet),
                typeof(api.CalneraCoreAssemblyDescriptor),
                typeof(codegenerator.PrivateScriptingCode),
                typeof(calnera.browser.scripting.PyModule_calnera),
                typeof(calnera.browser.scripting.PyApp),
                typeof(calnera.browser.scripting.PyViewer),
            };
        }

        /// <summary>
        /// No scripting extensions are supplied, and the result is null rather than an empty array.
        /// </summary>
        Type[] IScriptingPlugin.GetScriptingExtensions()
        {
            return null;
        }

        void IServiceProviderPlugin.ConfigureServices(IServiceCollection services)
        {
            // The factory runs when the singleton is first resolved. Create returns null if
            // construction throws, so the registered instance can be null.
            ServiceCollectionServiceExtensions.AddSingleton<IScriptingSupport>(services, delegate (IServiceProvider _)
            {
                return ScriptingSupportForIPC.Create();
            });
        }
    }
}
