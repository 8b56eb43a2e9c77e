/*
 * Classifies every selected object in the store and publishes the result through a
 * producer–consumer pipeline. RunCore first counts the matching objects to size the progress
 * monitor and resolves per-class tags and colors. It then starts one loader task, several
 * classifier tasks and one publisher task, joined by two bounded BlockingCollections. Each
 * classifier builds the feature vector from the configured bundle and takes the first label the
 * configuration's classifier returns. The publisher writes each result and records the object's id
 * in UndoInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.machinelearning.core.oc
{
    public class ObjectClassificationRunner
    {
        private IObjectStoreFactory m_storeFactory;
        private readonly ScopeID m_scopeId;
        private readonly IFeatureContextFactory m_featureContextFactory;
        private readonly IObjectStoreFactory m_objectStoreFactory;
        private readonly ObjectClassificationConfiguration m_config;
        private readonly IObjectClassificationPublisher m_publisher;

        public ObjectClassificationRunner(IFeatureContextFactory featureContextFactory, IObjectStoreFactory objectStoreFactory, ScopeID scopeId, ObjectClassificationConfiguration config, IObjectClassificationPublisher publisher)
        {
            m_storeFactory = objectStoreFactory;
            m_scopeId = scopeId;
            m_featureContextFactory = featureContextFactory ?? throw new ArgumentNullException(nameof(featureContextFactory));
            m_objectStoreFactory = m_storeFactory ?? throw new ArgumentNullException(nameof(objectStoreFactory));
            m_config = config ?? throw new ArgumentNullException(nameof(config));
            m_publisher = publisher ?? throw new ArgumentNullException(nameof(publisher));

            UndoInfo = new List<long>();
        }

        public bool AllTags { get; set; }

        public List<long> UndoInfo { get; }

        /// <summary>
        /// Builds the feature vector in bundle order, one double per Feature read at its
        /// ValueIndex, and returns the first (class index, double) tuple from the classifier.
        /// Returns null when any feature instance cannot be created or anything throws, including
        /// cancellation, and callers treat null as a skip.
        /// </summary>
        internal Tuple<int, double> GetClass(IFeatureContext featureContext, StorageObject segment, CancellationToken token) {
            try {
                List<double> triggers = new List<double>();

                foreach (var feature in m_config.Bundle.Features) {
                    var instance = feature.FeatureDescriptor.CreateInstance(featureContext,segment.Id, token);
                    if (instance == null) {
                        return null;
                    }
                    triggers.Add(instance.GetDoubleValue(feature.ValueIndex));
                }

                var classification = m_config.ObjectClassification.GetLabels(triggers);

                return classification[0];
            }
            catch {
                return null;
            }
        }

        //-------------------------------------------------------------------------------------
        ObjectParts GetRequiredParts()
        {
            // OR-combines each feature's required parts so the load fetches the data every feature
            // needs; the result is zero when there are no features.
            ObjectParts requiredParts = 0;
            foreach (var feature in m_config.Bundle.Features)
            {
                requiredParts |= feature.FeatureDescriptor.GetRequiredParts();
            }
            return requiredParts;
        }

        //-------------------------------------------------------------------------------------
        public void RunCore(SelectionBounds bounds, ObjectParts requiredParts, String[] inputTags, Dictionary<IObjectClass, TagInfo> tagInfos, string operationTagName, IProgressMonitor monitor)
        {
            var selection = new Selection();
            selection.ObjectTypes = m_config.Bundle.ObjectTypes();
            selection.TagMode = AllTags ? TagSelectionMode.AllTags : TagSelectionMode.AnyTag;
            selection.SetScope(m_scopeId);
            selection.SetTags(inputTags);
            selection.SetBounds(bounds ?? new SelectionBounds());
            // The first pass loads with parts 0 only to count the objects for the progress total.
            selection.SetParts(0);

            long count;
            using (var store = m_storeFactory.CreateStore()) {
                count = ObjectStoreHelper.LoadObjects(store, selection).Count();
            }

            monitor.BeginTask(count);

            selection.SetParts(ObjectParts.Header | requiredParts | GetRequiredParts());

            var classToTag = new Dictionary<IObjectClass, ObjectTag>();
            var classToColor = new Dictionary<IObjectClass, int>();
            ObjectTag operationTag = null;
            using (var commands = m_storeFactory.CreateCommands()) {

                // Every configured class needs a key in tagInfos or the indexer throws. A null
                // entry keeps the class's own color and gives no class tag.
                foreach (var klass in m_config.Classes) {
                    var ti = tagInfos[klass];
                    classToColor[klass] = ti != null ? ti.color : klass.Color;
                    classToTag[klass] = ti != null ? commands.FindCreateTag(ti.name, m_scopeId) : null;
                }

                if (operationTagName != null) {
                    // This tag is added to every object classified into an active class, alongside
                    // its class tag.
                    operationTag = commands.FindCreateTag(operationTagName, m_scopeId);
                }
            }


            // Example: 8 cores give 5 classifier tasks, and both queues hold at most 5*3 = 15
            // items, so the loader blocks while classifiers fall behind.
            var numThreads = Math.Max(1, Environment.ProcessorCount - 3);
            using (BlockingCollection<StorageObject> input_collection = new BlockingCollection<StorageObject>(numThreads * 3)) {
                using (BlockingCollection<Tuple<StorageObject, double>> output_collection = new BlockingCollection<Tuple<StorageObject, double>>(numThreads * 3)) {
                    // Load all segments...
                    Task load_task = Task.Factory.StartNew(() => LoadSegments(selection, input_collection, monitor.Token));

                    // Classify all segments...
                    var classification_tasks = new Task[numThreads];
                    for (int i = 0; i < classification_tasks.Length; i++) {
                        // All classifier tasks take from one shared input queue, so each loaded
                        // object is classified by exactly one task.
                        classification_tasks[i] = Task.Factory.StartNew(() => ClassifySegments(input_collection, operationTag, classToTag, classToColor, output_collection, monitor.Token));
                    }

                    // Publish all segments...
                    Task publish_task = Task.Factory.StartNew(() => PublishSegments(output_collection, monitor));

                    // The output queue is closed only after every classifier has finished, since
                    // they all add to it; closing it earlier would make their Add calls throw and
                    // drop results. The loader closes the input queue itself in LoadSegments.
                    Task.WaitAll(load_task);
                    Task.WaitAll(classification_tasks);
                    // last classification task has ended...
                    output_collection.CompleteAdding();
                    Task.WaitAll(publish_task);
                }
            }
        }

        private void PublishSegments(BlockingCollection<Tuple<StorageObject, double>> output_collection, IProgressMonitor monitor)
        {
            var token = monitor.Token;
            while (!token.IsCancellationRequested && !output_collection.IsCompleted) {
                try {
                    Tuple<StorageObject, double> segment = output_collection.Take(token);
                    m_publisher.Publish(segment.Item1, segment.Item2, token);
                    // Only this single publisher task adds to UndoInfo, so the plain List gets no
                    // concurrent writes during the run.
                    UndoInfo.Add(segment.Item1.Id);
                    monitor.Worked();
                }
                //The exceptions thrown here indicate graceful cancellation
                catch (InvalidOperationException) { }
                catch (OperationCanceledException) { }
            }
        }

        private void LoadSegments(Selection selection, BlockingCollection<StorageObject> collection, CancellationToken token)
        {
            using (var store = m_storeFactory.CreateStore()) {
                try {
                    // Objects are streamed one by one, and Add blocks while the bounded queue is
                    // full.
                    foreach(var objectInfo in ObjectStoreHelper.LoadObjects(store, selection)) {
                        if (token.IsCancellationRequested) {
                            break;
                        }
                        var obj = objectInfo.ToStorageObject();
                        collection.Add(obj, token);
                    }
                }
                //The exceptions thrown here indicate graceful cancellation
                catch (InvalidOperationException) { }
                catch (OperationCanceledException) { }
                finally {
                    // Completing in finally lets the classifier loops end even when loading stops
                    // early or throws.
                    collection.CompleteAdding();
                }
            }
        }

        private void ClassifySegments(BlockingCollection<StorageObject> intputCollection, ObjectTag operationTag, Dictionary<IObjectClass, ObjectTag> classToTag, Dictionary<IObjectClass, int> classToColor, BlockingCollection<Tuple<StorageObject, double>> outputCollection, CancellationToken token)
        {
            // Each classifier task owns its own feature context, created with no descriptors and
            // pointed at each object before its features are computed.
            using (var featureContext = m_featureContextFactory.Create(Array.Empty<IFeatureDescriptor<IFeature>>())) {
                while (!token.IsCancellationRequested && !intputCollection.IsCompleted) {
                    try {
                        var segment = intputCollection.Take(token);

                        featureContext.SetCurrentObject(segment);
                        var classInfo = GetClass(featureContext, segment, token);
                        if (classInfo == null) {
                            // A null result, from a missing feature instance or any exception in
                            // GetClass, skips this object: the throw is caught below, nothing is
                            // published and the loop goes on.
                            throw new OperationCanceledException("Cancelled by user.");
                        }
                        // Item1 indexes Classes, so the classifier's label numbering has to follow
                        // the configuration's class list order.
                        var cls = m_config.Classes[classInfo.Item1];
                        if (cls != null && cls.IsActive) {
                            // Replaces any existing tags on the object with the operation tag and
                            // the class tag.
                            segment.Tags = new List<ObjectTag>();
                            if (operationTag != null) {
                                segment.Tags.Add(operationTag);
                            }

                            if (classToTag.TryGetValue(cls, out ObjectTag tag) && tag != null) {
                                segment.Tags.Add(tag);
                            }

                            if (classToColor.TryGetValue(cls, out int color)) {
                                segment.Color = color;
                            }
                            // Objects of inactive classes are never queued, so they are neither
                            // published nor counted as worked on the monitor.
                            outputCollection.Add(new Tuple<StorageObject, double>(segment, classInfo.Item2), token);
                        }
                    }
                    //The exceptions thrown here indicate graceful cancellation
                    catch (InvalidOperationException) { }
                    catch (OperationCanceledException) { }
                }
            }
        }
    }
}
