/*
 * Caches basic information about machine-learning trainings stored as metadata entries in a
 * document, filtered by the adapter's classifier tag, and keeps that cache in step with the
 * document through its MetadataChanged event. The constructor subscribes and builds the full list.
 * After that, additions arrive as dirty placeholders, changes mark entries dirty and removals drop
 * them. Dirty entries are reparsed only when infos are requested, through RefreshDirty or
 * RefreshID, which load the entry's XML through the adapter and map recognised configuration types
 * to info records. Dispose removes the event subscription.
 */
using calnera.analysis.classifier.classifier.design;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.model;
// using calnera.analysis.classifier.model.il;
// using calnera.analysis.classifier.model.vigra;
using calnera.browser;
using calnera.machinelearning.core;
using calnera.machinelearning.core.oc;
// using calnera.machinelearning.vigra;
using imagecore.metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace calnera.analysis.classifier
{
    public class MLMetaInfoHelper : IDisposable
    {
        /// <summary>
        /// Cached infos; an entry may be a placeholder holding only MetadataId and Dirty until it
        /// is refreshed.
        /// </summary>
        private List<ITrainingBasicInfo> trainingList;
        private Document document;
        private IUIAdapter<ISerializer> adapter;
        public MLMetaInfoHelper(Document doc, IUIAdapter<calnera.machinelearning.core.ISerializer> adap)
        {
            adapter = adap;
            trainingList = new List<ITrainingBasicInfo>();
            if (document != null)
                document.MetadataChanged -= MLMetaInfoHelper_MetadataChanged;
            document = doc;
            if (doc != null)
                doc.MetadataChanged += MLMetaInfoHelper_MetadataChanged;
            // With a null document the subscription is skipped and the list stays empty.
            RefreshInfosComplete();
        }

        public void RefreshInfosComplete()
        {
            // Clearing first drops placeholders and stale entries; the query asks only for basic
            // parts, and each matching id is then read again with its value through
            // GetConfiguration, which opens a store of its own.
            trainingList.Clear();
            if (document != null)
            {
                MetadataQuery query = new MetadataQuery();
                query.Tag = adapter.ClassifierTag;
                query.Parts = MetadataEntryParts.Basic;

                using (var store = document.CreateMetadataStore())
                {
                    foreach (MetadataEntry entry in store.Query(query))
                    {
                        IConfiguration cfg = GetConfiguration(entry.Id);
                        // An entry whose XML fails to load or whose configuration type is not
                        // recognised yields null and is left out.
                        ITrainingBasicInfo info = ConfigToTrainingMetaInfo(cfg, entry.Id);
                        if (info != null)
                        {
                            trainingList.Add(info);
                        }
                    }
                }
            }
        }

        public void RefreshDirty() 
        {
            if (document != null)
            {
                // ToArray copies the ids first because RefreshID removes and re-adds list items,
                // which would break enumeration of the lazy query over the same list.
                foreach (var id in trainingList.Where(x => x.Dirty == true).Select(x => x.MetadataId).ToArray())
                    RefreshID(id);
            }
        }

        public void RefreshID(long metaDataId )
        {
            if (document != null)
            {
                
                ITrainingBasicInfo info = trainingList.Where(info => info.MetadataId == metaDataId).FirstOrDefault();
                // Unknown ids and entries that are not dirty are left untouched, so calling this
                // for a clean entry costs only a list scan.
                if (info !=null && info.Dirty == true)
                {
                    IConfiguration config = GetConfiguration(metaDataId);
                    trainingList.Remove(info);
                    // If the configuration no longer parses, no entry is kept under this id.
                    ITrainingBasicInfo refreshed = ConfigToTrainingMetaInfo(config, metaDataId);
                    // The refreshed info is appended, so refreshing moves an entry to the end of
                    // the list.
                    if (refreshed != null)
                        trainingList.Add(refreshed);
                }
            }
        }

        public List<ITrainingBasicInfo> GetMetaInfos() 
        {
            RefreshDirty();
            // Returns a new list so callers cannot change the cache's membership, though the info
            // objects themselves are shared.
            return trainingList.ToList();
        }

        public List<ITrainingBasicInfo> GetOnlyTrainedMetaInfos() 
        {
            return GetMetaInfos().Where(training => training.IsTrained).ToList();
        }

        public ITrainingBasicInfo GetValidInfosForId(long metadataId)
        {
            // Only this id is refreshed; the result is null when the id is not cached or its
            // configuration no longer parses.
            RefreshID(metadataId);
            return trainingList.Where(info => info.MetadataId == metadataId).FirstOrDefault();
        }

        public IConfiguration GetConfiguration(long metadataId)
        {
            // Needs a non-null document; the callers in this class check that first.
            using (var store = document.CreateMetadataStore())
            {
                MetadataEntry entry = store.GetMetadataById(metadataId, MetadataEntryParts.Value);
                IConfiguration config = null;
                try
                {
                    XmlDocument xDoc = new XmlDocument();

                    xDoc.LoadXml(entry.StringValue);
                    config = adapter.LoadConfiguration(xDoc);
                }
                catch
                {
                    // Any failure, such as a missing entry, malformed XML or a configuration the
                    // serializer rejects, turns into null instead of an exception.
                    return null;
                }
                return config;
            }
        }

        public Document SourceDocument { get { return document; } }
        public IUIAdapter<ISerializer>  SourceAdaptor { get { return adapter; } }

        

        public void Dispose()
        {
            // Without this the document keeps a reference to the helper and keeps calling its
            // handler after disposal.
            if (document != null)
                document.MetadataChanged -= MLMetaInfoHelper_MetadataChanged;
        }

        

        private void MLMetaInfoHelper_MetadataChanged(object sender, MetadataEventArgs e)
        {
            // Added entries are checked for the fixed MachineLearningConfiguration tag, not the
            // adapter's classifier tag, and enter the list as dirty placeholders to be parsed on
            // the next refresh.
            if (e.Change == MetadataEventArgs.ChangeType.Added)
            {
                // With a null document the store is null, so the using block and the lookup do
                // nothing.
                using (var store = document?.CreateMetadataStore())
                {
                    MetadataEntry entry = store?.GetMetadataById(e.MetadataId, MetadataEntryParts.Tags);
                    if (entry?.Tags != null && entry.Tags.Contains("MachineLearningConfiguration"))
                    {
                        //only add to list without entry
                        trainingList.Add(new ImageTrainingBasicInfo() { MetadataId = entry.Id, Dirty = true });
                    }
                }

                
            }
            else if (e.Change == MetadataEventArgs.ChangeType.Removed)
            {
                if (trainingList.Count > 0)
                {
                    int idx = trainingList.FindIndex(training => training.MetadataId == e.MetadataId);
                    // Only the first entry with this id is removed.
                    if (idx >= 0) { trainingList.RemoveAt(idx); return; }
                }

            }
            else if (e.Change == MetadataEventArgs.ChangeType.Changed)
            {
                if (trainingList.Count > 0)
                {
                    // The entry is only marked dirty; parsing waits until the next GetMetaInfos or
                    // GetValidInfosForId.
                    ITrainingBasicInfo entry = trainingList.Where(training => training.MetadataId == e.MetadataId).FirstOrDefault();
                    if (entry != null)
                        entry.Dirty = true;
                }
            }
        }



        /// <summary>
        /// Unknown configuration types give null, which the callers leave out of the list.
        /// </summary>
        private ITrainingBasicInfo ConfigToTrainingMetaInfo(IConfiguration config, long id)
        {
            // VigraConfiguration maps to an image info flagged as a deprecated Vigra training,
            // MLPixelTrainerConfig to an image info without that flag, and
            // ObjectClassificationConfiguration to an object info; a null config matches none and
            // gives null.
            if (config is VigraConfiguration)
            {
                return GetBasicImageMLVigraInfos((VigraConfiguration)config, id);
            }
            else if (config is MLPixelTrainerConfig)
            {
                return GetBasicMLInfos((MLPixelTrainerConfig)config, id); // compatibilty to old trainings - deprectated !!!
            }
            if (config is ObjectClassificationConfiguration)
            {
                return GetBasicOCInfos(config, id);
            }
            return null;
        }

        private static ITrainingBasicInfo GetBasicOCInfos(IConfiguration config, long id)
        {
            // The caller has already checked the type, so the cast result is not null here.
            ObjectClassificationConfiguration trainingConfig = config as ObjectClassificationConfiguration;
            return new ObjectTrainingBasicInfo()
            {
                MetadataId = id,
                Dirty = false,
                IsTrained = config.IsTrained,
                TrainingName = config.Name,
                FeatureSetName = trainingConfig.Bundle.Name,
                ClassList = config.Classes.ToList(),
            };
        }

        private static ITrainingBasicInfo GetBasicMLInfos(MLPixelTrainerConfig config, long id)
        {
            // Max and min scale come from the classifier's feature set, where an empty set gives 0
            // for both.
            return new ImageTrainingBasicInfo()
            {
                MetadataId = id,
                Dirty = false,
                IsTrained = config.IsTrained,
                TrainingName = config.Name,
                PixelSize = config.PixelSizes,
                Use3DFeatures = config.Classifier?.Uses3DFeatures ?? false,
                ClassList = config.Classes.ToList(),
                FeatureZoom = config.FeatureZoom,
                FeatureSetId = config.SelectedFeatureSetId,
                FeatureSetName = FeatureSetIds.NameFromId(config.SelectedFeatureSetId),
                FeatureMaxScale = config.Classifier.FeatureSet.MaxScale,
                FeatureMinScale = config.Classifier.FeatureSet.MinScale,
                IsDeprecatedVigraTraining = false, // compatibilty to old trainings - deprectated !!!
            };
        }

        private static ITrainingBasicInfo GetBasicImageMLVigraInfos(VigraConfiguration config, long id)
        {
            // Differs from the older path by reading the Ilastik import flag and the 3D flag
            // straight from the configuration.
            return new ImageTrainingBasicInfo()
            {
                MetadataId = id,
                Dirty = false,
                IsTrained = config.IsTrained,
                IsIlastik = config.IlastikImport,
                TrainingName = config.Name,
                PixelSize = config.PixelSizes,
                Use3DFeatures = config.Use3DFeatures,
                ClassList = config.Classes.ToList(),
                FeatureZoom = config.FeatureZoom,
                FeatureSetId = config.SelectedFeatureSetId,
                FeatureSetName = FeatureSetIds.NameFromId(config.SelectedFeatureSetId),
                FeatureMaxScale = config.Classifier.FeatureSet.MaxScale,
                FeatureMinScale = config.Classifier.FeatureSet.MinScale,
                IsDeprecatedVigraTraining = true, // compatibilty to old trainings
            };
        }
    }
}
