/*
 * Gives each pipeline configuration of a document a stable store-object tag for multi-run results,
 * and can apply that tag once as the viewer's primary object tag filter. GetCreateTag looks first
 * at the cached entry, then at a JSON list stored in document metadata under MULTIRUN_TAG, and
 * only then creates a timestamped tag, which it writes back to that metadata. AnalysisPipyline
 * must run before SelectTagOnceIfExists because it decides whether the pipeline feeds objects into
 * its store operation. SelectTagOnceIfExists also needs a tag already cached by GetCreateTag, and
 * it acts only once until ResetTagSelection is called.
 */
namespace calnera.analysisui.multiRunPanel
{
    using System;
    using System.Linq;
    using calnera.analysis.core;
    using calnera.analysisoperations.store;
    using calnera.analysisui.documents;
    using calnera.analysisui.Resources;
    using calnera.browser;
    using calnera.browser.commands;
    using calnera.ImageAbstraction;
    using calnera.visionui;
    using imagecore.metadata;
    using Newtonsoft.Json;

    internal class MultiRunStoreObjectTag
    {
        public const string MULTIRUN_METADATA_TAG = "MULTIRUN_TAG";

        private MultiRunTagEntry? m_tagEntry;

        /// <summary>
        /// Entries match on both pipeline id and configuration hash, so editing a pipeline's
        /// configuration leads to a new tag instead of reusing the old one.
        /// </summary>
        public string GetCreateTag(Document document, PipelineDescriptor pipelineDescriptor)
        {
            // could be that we already know the tag
            if (m_tagEntry != null && m_tagEntry.Tag != null && Match(pipelineDescriptor, m_tagEntry))
            {
                return m_tagEntry.Tag;
            }

            // or we have already saved a tag as metadata into the document
            using var mds = document.GetMetadataStoreFactory().Create();
            var entry = mds.QueryFirst(new MetadataQuery
            {
                Tag = MULTIRUN_METADATA_TAG,
                Parts = MetadataEntryParts.Value,
            });
            // Empty or malformed JSON parses to null and is treated as having no saved setup. A
            // matching saved entry whose Tag is null falls through and gets a new tag below.
            var multiRunTagSetup = MultiRunTagSetup.TryParseJson(entry?.StringValue);
            var savedEntry = multiRunTagSetup?.Entries?.FirstOrDefault(e => e != null && Match(pipelineDescriptor, e));
            if (savedEntry != null && savedEntry.Tag != null)
            {
                m_tagEntry = savedEntry;
                return m_tagEntry.Tag;
            }

            // or we must create and save a new one
            var tag = $"{ResourceStrings.MultiRun_StoreTagPrefix} {DateTime.Now:s}";
            // The new tag is the resource prefix followed by the local time in sortable "s"
            // format, precise only to the second. The saved list is copied so that entries can be
            // added to it and filtered.
            var allSavedEntries = multiRunTagSetup?.Entries?.ToList() ?? [];
            var entryToSave = savedEntry; // may be null, in this case the allSavedEntries.Add() below will be executed
            if (entryToSave == null)
            {
                entryToSave = new MultiRunTagEntry { PipelineId = pipelineDescriptor.PipelineId, Configuration = pipelineDescriptor.ConfigurationHash, Tag = tag };
                allSavedEntries.Add(entryToSave);
            }
            else
            {
                // An entry matched but had no tag, so the fresh tag is written into that same
                // entry and no duplicate is added.
                entryToSave.Tag = tag;
            }

            var savedPipelineIds = DocumentPipelines.GetDocumentPipelines(document);
            // Drops entries whose pipeline id and configuration no longer match any pipeline in
            // the document. Even the entry just created survives only if the given descriptor
            // matches one of them.
            allSavedEntries = allSavedEntries.Where(e => e != null && savedPipelineIds.Any(p => Match(p, e))).ToList();
            multiRunTagSetup ??= new MultiRunTagSetup();
            multiRunTagSetup.Entries = allSavedEntries.ToArray();
            // The metadata entry is added if none existed and updated otherwise. In both cases
            // PutIntoHistory is false, which keeps the write out of the command history.
            if (entry == null)
            {
                entry = new MetadataEntry { Tags = [MULTIRUN_METADATA_TAG], StringValue = multiRunTagSetup.ToJson() };
                var addMetaDataCmd = new AddMetadataCommand(document, entry) { PutIntoHistory = false };
                document.executeCommand(addMetaDataCmd);
            }
            else
            {
                entry.StringValue = multiRunTagSetup.ToJson();
                var updateMetaDataCmd = new UpdateMetadataCommand(document, entry) { PutIntoHistory = false };
                document.executeCommand(updateMetaDataCmd);
            }

            m_tagEntry = entryToSave;
            return m_tagEntry.Tag;
        }

        /// <summary>
        /// Set by SelectTagOnceIfExists, so the tag filter is pushed into the viewer only once per
        /// ResetTagSelection.
        /// </summary>
        public bool AlreadySelectedOnce { get; private set; }

        public void ResetTagSelection()
        {
            AlreadySelectedOnce = false;
        }

        private bool m_pipelineStoreObjects;

        /// <summary>
        /// Loads the pipeline with a NullErrorHandler and stops at the first StoreObjectOperation,
        /// whose connected primary input sets the flag. A null descriptor, or a pipeline with no
        /// such operation, leaves the previous flag value in place.
        /// </summary>
        public void AnalysisPipyline(PipelineDescriptor? pipelineDescriptor)
        {
            if (pipelineDescriptor == null)
            {
                return;
            }

            var pipeline = new Pipeline(new NullErrorHandler());
            pipelineDescriptor.LoadPipeline(pipeline, true);
            foreach (var opAd in pipeline.Items)
            {
                if (opAd?.Operation is StoreObjectOperation storeObjectOperation)
                {
                    m_pipelineStoreObjects = storeObjectOperation.IsPrimaryInputConnected;
                    return;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the pipeline stores objects, no selection has happened yet, a viewer
        /// context exists and GetCreateTag has cached an entry.
        /// </summary>
        public void SelectTagOnceIfExists(ViewerContext? viewerContext)
        {
            if (!m_pipelineStoreObjects ||
                AlreadySelectedOnce ||
                viewerContext == null ||
                m_tagEntry == null)
            {
                return;
            }

            AlreadySelectedOnce = true;
            var svm = viewerContext.getStackViewModel();
            if (svm != null)
            {
                // The object settings are read, their primary tags are replaced with this tag
                // alone, and then they are assigned back, so the change reaches the stack view
                // model through its setter.
                var ov = svm.ObjectSettings;
                ov.Primary.Tags = [m_tagEntry.Tag];
                svm.ObjectSettings = ov;
            }
        }

        private static bool Match(PipelineDescriptor pipelineDescriptor, MultiRunTagEntry entry)
        {
            return entry.PipelineId == pipelineDescriptor.PipelineId && entry.Configuration == pipelineDescriptor.ConfigurationHash;
        }

        /// <summary>
        /// One saved mapping from a pipeline id and configuration hash to its tag. It is kept as an
        /// element of the metadata JSON.
        /// </summary>
        [System.Reflection.Obfuscation]
        private record MultiRunTagEntry
        {
            public long PipelineId { get; set; }

            public string? Configuration { get; set; }

            public string? Tag { get; set; }
        }

        [System.Reflection.Obfuscation]
        private class MultiRunTagSetup
        {
            public MultiRunStoreObjectTag.MultiRunTagEntry[]? Entries { get; set; }

            /// <summary>
            /// Deserialization errors are swallowed and give null, just as empty input does.
            /// </summary>
            public static MultiRunTagSetup? TryParseJson(string? json)
            {
                if (string.IsNullOrEmpty(json))
                {
                    return null;
                }

                MultiRunTagSetup? multiRunTagSetup = null;
                try
                {
                    multiRunTagSetup = JsonConvert.DeserializeObject<MultiRunTagSetup>(json);
                }
                catch
                {
                    // ignore
                }

                return multiRunTagSetup;
            }

            public string? ToJson()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
    }
}
