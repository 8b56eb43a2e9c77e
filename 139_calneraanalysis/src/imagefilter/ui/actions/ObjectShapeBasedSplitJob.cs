using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.analysis.core;
using calnera.analysis.objectmodification.modifiers;
using calnera.analysis.objectmodification.publishers;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.analysis.imagefilter.ui.actions
{
    /// <summary>
    /// Splits the given segments by their shape (the watershed-based object splitter of the
    /// "Splitting" operation) and stores the parts as new segments, as one undoable exchange.
    /// Objects that are no segments are counted as invalid and left as they are.
    /// </summary>
    internal class ObjectShapeBasedSplitJob : DocumentJob
    {
        private readonly long[] m_objectIds;

        public ObjectShapeBasedSplitJob(Document document, long[] objectIds, bool removeOriginals)
            : base(document)
        {
            m_objectIds = objectIds;
            RemoveOriginals = removeOriginals;
            Name = "Splitting segments";
        }

        /// <summary>Split sensitivity from 0 to 1.</summary>
        public double SplitSensitivity { get; set; } = 0.5;

        /// <summary>Id of the image (scope) the objects belong to.</summary>
        public string ScopeId { get; set; }

        public bool UseAnalysisStore { get; set; }

        public bool RemoveOriginals { get; set; }

        /// <summary>Tags given to every created part, besides the tags of its source.</summary>
        public string[] TagsToAdd { get; set; } = new string[0];

        public int NumberOfInvalidObjects { get; private set; }

        public long[] CreatedIds { get; private set; } = new long[0];

        public override JobResult run(IProgressMonitor monitor)
        {
            if (m_objectIds == null || m_objectIds.Length == 0)
                return JobResult.OK;

            var image = Document.ImageContainer.GetImage(ScopeId);
            var scopeId = Document.GetObjectStoreFactory(UseAnalysisStore).GetScopeID(image);

            var command = new AsyncExchangeObjectsCommand(Document, "Split segments");
            command.RemoveOriginals = RemoveOriginals;
            command.UseAnalysisStore = UseAnalysisStore;
            Browser.ExecuteCommand(command);

            var splitIds = new List<long>();
            var createdIds = new List<long>();
            try
            {
                monitor.BeginTask(Name, m_objectIds.Length);
                var splitter = new WatershedBasedObjectSplitter { SplitSensitivity = SplitSensitivity };
                var parts = new PartsPublisher();
                splitter.Initialize(new Extent(image), false, false, 1, parts, monitor.Token);
                try
                {
                    foreach (var id in m_objectIds)
                    {
                        if (monitor.IsCanceled)
                            break;

                        StorageObject segment;
                        using (var commands = DocumentObjectStore.GetStore(Document, UseAnalysisStore).CreateCommands())
                        {
                            segment = commands.GetObject(id);
                            if (segment is SegmentObject)
                            {
                                segment.Geometries = commands.GetGeometry(id).ToList();
                                segment.Tags = commands.GetTags(id).ToList();
                            }
                        }

                        if (!(segment is SegmentObject) || segment.Geometries.Count == 0)
                        {
                            NumberOfInvalidObjects++;
                            monitor.Worked();
                            continue;
                        }

                        parts.Masks.Clear();
                        splitter.BeginFrame(new SelectionBounds { T1 = segment.Bounds.T1, T2 = segment.Bounds.T1 });
                        splitter.Modify(segment);
                        splitter.FinishFrame(new SelectionBounds { T1 = segment.Bounds.T1, T2 = segment.Bounds.T1 });

                        var created = CreateParts(segment, parts.Masks, scopeId);
                        if (created.Length > 0)
                        {
                            splitIds.Add(id);
                            createdIds.AddRange(created);
                        }
                        monitor.Worked();
                    }
                }
                finally
                {
                    splitter.Finish();
                }

                CreatedIds = createdIds.ToArray();
                if (CreatedIds.Length > 0)
                    Document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.INSERT, CreatedIds, UseAnalysisStore));
                command.NotifyFinished(splitIds.ToArray(), CreatedIds);
            }
            finally
            {
                Document.getCommandStack().commandFinished(command);
                monitor.Done();
            }

            return JobResult.OK;
        }

        /// <summary>
        /// Stores the parts of one segment, named "name (n)" after it (one part keeps the name), with its color and tags.
        /// </summary>
        private long[] CreateParts(StorageObject source, List<RegionMask3D> masks, ScopeID scopeId)
        {
            var tags = source.Tags.Select(tag => tag.Name).Union(TagsToAdd ?? new string[0]).ToArray();
            var ids = new List<long>();
            int part = 1;
            foreach (var mask in masks)
            {
                var geometries = new List<Geometry>();
                foreach (var slice in mask.RegionMasks)
                    geometries.Add(new RegionMaskGeometry(slice.Value, slice.Key));

                var create = new CreateSegmentCommand(Document, geometries, source.Bounds.T1);
                create.UseAnalysisStore = UseAnalysisStore;
                create.SetScope(scopeId);
                create.FilterTags = tags;
                create.Name = masks.Count == 1 ? source.Name : $"{source.Name} ({part++})";
                create.Color = source.Color;
                create.RaiseEvents = false;
                create.PutIntoHistory = false;
                if (create.canExecute() && create.execute() && create.CreatedObjectId != 0)
                    ids.Add(create.CreatedObjectId);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Collects the masks the splitter publishes for the current segment.
        /// </summary>
        private class PartsPublisher : ObjectPublisher
        {
            public readonly List<RegionMask3D> Masks = new List<RegionMask3D>();

            public void Initialize()
            {
            }

            public void RegisterOriginalObject(StorageObject segment, RegionMask3D mask)
            {
            }

            public void Publish(StorageObject segment, RegionMask3D mask, bool OnlyModifiedObjects, CancellationToken cancellation)
            {
                if (mask != null && !mask.IsEmpty)
                    Masks.Add(mask);
            }

            public void Finish()
            {
            }
        }
    }
}
