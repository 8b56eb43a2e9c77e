using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.View
{
    /// <summary>
    /// Manages loading of document specific ViewerPlugins.
    /// </summary>
    public static class ViewerPluginFactory
    {
        /// <summary>
        /// Links one plugin instance to one document; both are held weakly so the cache never keeps
        /// a closed document or its plugin alive.
        /// </summary>
        private sealed class ViewerPluginCacheItem
        {
            /// <summary>
            /// Source of the plugin (Plugin assembly name + ';' + Plugin Type).
            /// </summary>
            private readonly string pluginSource;

            /// <summary>
            /// A weak reference to the ImageDocument linked to the plugin.
            /// </summary>
            private readonly WeakReference documentRef;

            /// <summary>
            /// A weak reference to the plugin created for the document.
            /// </summary>
            private readonly WeakReference pluginRef;

            public ViewerPluginCacheItem(string pluginSource, ImageDocument document, ViewerPlugin plugin)
            {
                // Subscribing ties this item to the document's lifetime; the handler removes the
                // item when the document closes.
                document.Closed += OnDocumentClosed;
                this.pluginSource = pluginSource;
                documentRef = new WeakReference(document);
                pluginRef = new WeakReference(plugin);
            }

            public string PluginSource { get { return pluginSource; } }

            public ImageDocument ImageDocument { get { return documentRef.Target as ImageDocument; } }

            public ViewerPlugin ViewerPlugin { get { return pluginRef.Target as ViewerPlugin; } }


            /// <summary>
            /// Unsubscribing needs the document still alive; once it is collected there is nothing
            /// left to detach from.
            /// </summary>
            internal void DeregisterFromDocumentClosed()
            {
                var doc = ImageDocument;
                if (doc != null)
                {
                    doc.Closed -= OnDocumentClosed;
                }
            }

            private void OnDocumentClosed(object sender, DocumentCloseEventArgs e)
            {
                DeregisterFromDocumentClosed();

                // The cache is shared across threads, so removal uses the same lock as lookup.
                lock (PluginCache)
                {
                    PluginCache.Remove(this);
                }
            }
        }

        /// <summary>
        /// List of plugin types.
        /// </summary>
        private static List<Type> plugInTypes;

        /// <summary>
        /// A list of item currently cached, keeping a strong reference as long as the document is referenced from somewhere else.
        /// </summary>
        private static readonly List<ViewerPluginCacheItem> PluginCache = new();

        /// <summary>
        /// Creates a new instance of the image viewer plugin for the specified image document.
        /// </summary>
        /// <param name="imageDocument">the ImageDocument to view</param>
        /// <returns>An instance of the proper image viewer plugin or null if no ImageViewerPlugin exists</returns>
        public static ViewerPlugin CreateImageViewerPlugin(ImageDocument imageDocument)
        {
            // Type discovery runs lazily on first use and again after Reset.
            UpdateTypeInfos();
            var source = GetViewerPluginSource(imageDocument);
            // Shared sources reuse one plugin per document and source; all others get a new
            // instance on each call.
            return
                IsViewerPluginShared(source) ?
                GetCachedOrNewPlugin(imageDocument, source) :
                (ViewerPlugin)Helpers.ObjectFromSource(source);
        }

        /// <summary>
        /// Determines whether the plugin may be cached.
        /// </summary>
        /// <param name="viewerPluginSource">The viewer plugin source.</param>
        /// <returns>
        ///     <c>true</c> if the viewer plugin is cached; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsViewerPluginShared(string viewerPluginSource)
        {
            // Matching is by substring of the source text, case sensitive; a null source, meaning
            // no plugin type, is never shared.
            var isCached = viewerPluginSource != null
                && (viewerPluginSource.Contains("SrSIM")
                    || viewerPluginSource.Contains("SIM")
                    || viewerPluginSource.Contains("Aurox"));

            return isCached;
        }

        /// <summary>
        /// Gets the assembly and type name of the specified image document
        /// </summary>
        /// <param name="imageDocument"></param>
        /// <returns></returns>
        public static string GetViewerPluginSource(ImageDocument imageDocument)
        {
            string result = null;

            var t = GetViewerPluginType(imageDocument);
            if (t != null)
            {
                var assemblyName = t.Module.Name;
                // Remove ".dll" from the module name
                assemblyName = assemblyName[0..^4];
                // Produces "assembly;full type name", the form parsed back by
                // Helpers.ObjectFromSource.
                result = assemblyName + ";" + t.FullName;
            }

            return result;
        }

        /// <summary>
        /// Gets the plugin type that supports the specified image document if any exists.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        /// <returns>The corresponded plugin else (Null)</returns>
        public static Type GetViewerPluginType(ImageDocument imageDocument)
        {
            UpdateTypeInfos();

            if (imageDocument == null)
            {
                return null;
            }

            Type result = null;
            foreach (Type t in plugInTypes)
            {
                var supports = false;

                // SupportsDocument is looked up by name as a public static method on each type,
                // since static members cannot be overridden.
                var mi = t.GetMethod("SupportsDocument");
                if (mi != null)
                {
                    supports = (bool)mi.Invoke(null, new object[] { imageDocument });
                }

                if (supports)
                {
                    // At most one plugin may claim a document; a second match throws rather than
                    // picking one arbitrarily.
                    if (result != null)
                    {
                        throw new ApplicationException("Two ViewerPlugins should not support the same document!");
                    }

                    result = t;
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the plugin option page visibility.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        /// <param name="optionsVisibilities">Lookup dictionary for plugin type and optionpage visiblity flag.</param>
        public static void UpdatePluginOptionPageVisibility(ImageDocument imageDocument, ObjectNamespaceDictionary optionsVisibilities)
        {
            UpdateTypeInfos();

            foreach (var t in plugInTypes)
            {
                var mi = t.GetMethod("UpdatePluginOptionPageVisibility");
                if (mi != null)
                {
                    mi.Invoke(null, new object[] { imageDocument, optionsVisibilities });
                }
            }
        }

        /// <summary>
        /// Resets this instance to have no plugins loaded.
        /// </summary>
        public static void Reset()
        {
            // Clearing the list forces the next call to query the plugin provider again.
            plugInTypes = null;
        }

        private static ViewerPlugin GetCachedOrNewPlugin(ImageDocument document, string pluginSource)
        {
            lock (PluginCache)
            {
                ViewerPlugin cachedPlugin = null;
                // Walking backwards lets dead entries be removed by index without skipping the
                // next one.
                for (int i = PluginCache.Count - 1; i >= 0; i--)
                {
                    var cacheItem = PluginCache[i];
                    var source = cacheItem.PluginSource;
                    var currentDocument = cacheItem.ImageDocument;
                    var plugin = cacheItem.ViewerPlugin;
                    // If either weak target was collected the entry is useless, so it is dropped
                    // even before the close handler has run.
                    if (currentDocument == null || plugin == null)
                    {
                        // The document has been closed, but the event handler hasn't been executed yet
                        cacheItem.DeregisterFromDocumentClosed();
                        PluginCache.RemoveAt(i);
                    }
                    else if (source == pluginSource && ReferenceEquals(currentDocument, document))
                    {
                        cachedPlugin = plugin;
                    }
                }

                if (cachedPlugin == null)
                {
                    // A new plugin is created and cached inside the lock, so two threads asking
                    // for the same document get the same instance.
                    cachedPlugin = (ViewerPlugin)Helpers.ObjectFromSource(pluginSource);
                    PluginCache.Add(new ViewerPluginCacheItem(pluginSource, document, cachedPlugin));
                }

                return cachedPlugin;
            }
        }

        private static void UpdateTypeInfos()
        {
            // The list is built without a lock, so two first calls on different threads could both
            // fill it.
            if (plugInTypes == null)
            {
                plugInTypes = new List<Type>();

                var pluginProvider = ApplicationServiceProvider.Instance.GetService<IPlugInProvider>();
                var types = pluginProvider.GetPlugInTypes(typeof(ViewerPlugin));
                foreach (var type in types)
                {
                    plugInTypes.Add(type.Type);
                }
            }
        }
    }
}
