/*
 * Lists the names of object tags stored for an image scope, from the document's object store.
 * useAnalysis is passed on to choose which store is read. A missing document, image or store gives
 * an empty array, and the commands object is disposed after reading.
 */
using System;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.analysis.ui;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using System.Linq;
using calnera.browser;

namespace calnera.analysisui
{
    public static class ObjectTagSource
    {
        public static string[] GetTagNames(Experiment experiment, bool useAnalysis)
        {
            // The experiment itself must not be null; only its document and scope are checked
            // further on.
            return GetTagNames(experiment.SourceDocument, experiment.SourceScope, useAnalysis);
        }

        public static string[] GetTagNames(Document document, IImage5D image, bool useAnalysis)
        {
            if (document == null || image == null) return System.Array.Empty<string>();

            var store = DocumentObjectStore.GetStore(document, useAnalysis);
            if (store == null) return System.Array.Empty<string>();

            using (var objectCommands = store.CreateCommands())
            {
                // Tags are looked up by the scope id of the given image, so only that scope's tags
                // are returned.
                var scopeId = objectCommands.GetScopeID(image);
                var tags = objectCommands.GetTagsForScope(scopeId);
                return tags.Select(t => t.Name).ToArray();
            }
        }
    }
}
