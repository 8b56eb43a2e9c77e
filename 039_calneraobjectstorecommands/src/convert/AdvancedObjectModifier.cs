/*
 * Applies one morphological or inclusion modification, chosen by ModificationSettings, to stored
 * objects and writes the results back as new segments. RunModification is the entry point. It
 * first sets the tag from the command description. It then either groups the sources by first
 * timepoint and merges their modified masks, or modifies each object on its own; the merge path is
 * taken when merging is requested and the modification reports overlapping results. Both paths
 * read objects through short-lived command sets on the store chosen by Document and
 * UseAnalysisStore, and both return source and created ids together. Cancellation is polled
 * through the progress monitor, and partial results are kept.
 */
using System.Linq;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.commands.convert
{
    public class AdvancedObjectModifier
    {
        /// <summary>
        /// Holds the single tag, the command description, that every segment created in a run is
        /// filtered with. It is set at the start of RunModification, so the perform methods rely on
        /// being called from there.
        /// </summary>
        private string[] m_tagsToAdd;

        public Document Document { get; set; }
        public ScopeID ScopeId { get; set; }
        public bool UseAnalysisStore { get; set; }

        public AdvancedObjectModificationSettings ModificationSettings { get; set; }
        public bool CreateGroups { get; set; }
        public bool MergeOverlappingObjects { get; set; }

        /// <summary>
        /// Gives the progress label for the current modification. RunModification calls both
        /// description methods before any object is read, so a modification outside the seven
        /// listed stops a run with NotImplementedException.
        /// </summary>
        public string GetTaskDescription()
        {
            switch (ModificationSettings.Modification)
            {
                case AdvancedObjectModification.Closing:
                    return "Closing objects";
                case AdvancedObjectModification.Dilation:
                    return "Dilating objects";
                case AdvancedObjectModification.Erosion:
                    return "Eroding objects";
                case AdvancedObjectModification.ExtractInclusions:
                    return "Extracting inclusions";
                case AdvancedObjectModification.FillInclusions:
                    return "Filling inclusions";
                case AdvancedObjectModification.Opening:
                    return "Opening objects";
                case AdvancedObjectModification.Skeleton:
                    return "Extracting skeleton";
                default:
                    throw new System.NotImplementedException("Unknown modification: " + ModificationSettings.Modification.ToString());
            }
        }

        /// <summary>
        /// The returned text also becomes the tag that RunModification attaches to created objects,
        /// so changing a wording here changes the tags written to the store.
        /// </summary>
        public string GetCommandDescription()
        {
            switch (ModificationSettings.Modification)
            {
                case AdvancedObjectModification.Closing:
                    return "Close objects";
                case AdvancedObjectModification.Dilation:
                    return "Dilate objects";
                case AdvancedObjectModification.Erosion:
                    return "Erode objects";
                case AdvancedObjectModification.ExtractInclusions:
                    return "Extract inclusions";
                case AdvancedObjectModification.FillInclusions:
                    return "Fill inclusions";
                case AdvancedObjectModification.Opening:
                    return "Open objects";
                case AdvancedObjectModification.Skeleton:
                    return "Extract skeleton";
                default:
                    throw new System.NotImplementedException("Unknown modification: " + ModificationSettings.Modification.ToString());
            }
        }

        /// <summary>
        /// Returns the source ids that were processed and the ids of everything created. After a
        /// cancel, an id or a whole time group is still reported if its step had already created
        /// objects, and the loop stops after that step.
        /// </summary>
        internal ExchangeObjectsData RunModification(long[] objects, IProgressMonitor monitor)
        {
            m_tagsToAdd = new[] { GetCommandDescription() };

            var modifiedIds = new System.Collections.Generic.List<long>();
            var createdIds = new System.Collections.Generic.List<long>();

            monitor.BeginTask(GetTaskDescription(), objects.Length);
            // Modifications that don't report overlapping results take the per-object path even
            // when merging is asked for.
            if (MergeOverlappingObjects && ModificationSettings.Modification.ResultsInOverlappingObjects())
            {
                var grouped = GroupByTime(objects, monitor.Token);

                // A cancel during grouping ends the run with both lists empty.
                if (monitor.IsCanceled)
                {
                    return new ExchangeObjectsData
                    {
                        ModifiedObjectIds = modifiedIds.ToArray(),
                        CreatedObjectIds = createdIds.ToArray()
                    };
                }

                foreach(var group in grouped)
                {
                    var createdByGroup = PerformMergedModification(group.Key, group.Value, new SubProgressMonitor(monitor, objects.Length));
                    // Every id of the group is reported as modified, since merged segments can't
                    // be traced back to single sources.
                    if (!monitor.IsCanceled || createdByGroup.Length > 0)
                    {
                        modifiedIds.AddRange(group.Value);
                        createdIds.AddRange(createdByGroup);
                    }
                    if (monitor.IsCanceled)
                        break;
                }
            }
            else
            {
                // Each source takes one progress step. An object whose modification yields
                // nothing, for example one without geometry, is still listed as modified unless
                // the run was cancelled.
                foreach (var id in objects)
                {
                    long[] created = PerformModification(id, new SubProgressMonitor(monitor, 1));
                    if (!monitor.IsCanceled || created.Length > 0)
                    {
                        modifiedIds.Add(id);
                        createdIds.AddRange(created);
                    }
                    if (monitor.IsCanceled)
                        break;
                }
            }

            return new ExchangeObjectsData
            {
                ModifiedObjectIds = modifiedIds.ToArray(),
                CreatedObjectIds = createdIds.ToArray()
            };
        }

        /// <summary>
        /// Buckets ids by the T1 of each object's bounds and keeps input order within a bucket: ids
        /// 7 (T1 0), 8 (T1 2) and 9 (T1 0) give {0: [7, 9], 2: [8]}.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<long>> GroupByTime(long[] ids, System.Threading.CancellationToken token)
        {
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<long>> groupedByTime = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<long>>();

            using (var commands = DocumentObjectStore.GetStore(Document, UseAnalysisStore).CreateCommands())
            {
                foreach (var id in ids)
                {
                    StorageObject storageObject = null;
                    storageObject = commands.GetObject(id);
                    
                    if (groupedByTime.TryGetValue(storageObject.Bounds.T1, out var group))
                        group.Add(id);
                    else
                        groupedByTime[storageObject.Bounds.T1] = new System.Collections.Generic.List<long> { id };
                }

                // The token is checked only after all ids are read, so a cancel does not shorten
                // the reads; RunModification checks the monitor itself afterwards.
                if (token.IsCancellationRequested) return groupedByTime;
            }

            return groupedByTime;
        }

        /// <summary>
        /// Modifies every object of one timepoint, merges all resulting masks together and creates
        /// one segment per merged result at that timepoint. Progress has three steps: modify, merge
        /// and create. Created segments carry only the command description tag, not the source
        /// tags, and all take the colour of the last object read.
        /// </summary>
        private long[] PerformMergedModification(int timepoint, System.Collections.Generic.List<long> ids, IProgressMonitor monitor)
        {
            monitor.BeginTask(3);

            int color = 0;
            var allModified = new System.Collections.Generic.List<RegionMask3D>();
            using (var cmds = DocumentObjectStore.GetStore(Document, UseAnalysisStore).CreateCommands())
            {
                foreach(var id in ids)
                {
                    StorageObject storageObject = null;
                    storageObject = cmds.GetObject(id);
                    // Geometries are attached to the object before its region mask is requested.
                    storageObject.Geometries = cmds.GetGeometry(id).ToList();
                    color = storageObject.Color;
                    var modified = storageObject.GetRegionMask().PerformModification(ModificationSettings, monitor.Token);
                    allModified.AddRange(modified);
                    // A cancel anywhere before creation returns no ids, so no segment is written
                    // for the group.
                    if (monitor.IsCanceled)
                        return new long[0];
                }
            }
            monitor.Worked();

            var merges = RegionMaskOperations3D.Merge(allModified, monitor.Token);
            if (monitor.IsCanceled)
                return new long[0];

            monitor.Worked();

            System.Collections.Generic.List<long> createdIds = new System.Collections.Generic.List<long>();
            foreach (var merge in merges)
            {
                var geometries = new System.Collections.Generic.List<Geometry>();
                foreach (var slice in merge.RegionMasks)
                    geometries.Add(new RegionMaskGeometry(slice.Value, slice.Key));

                CreateSegmentCommand command = new CreateSegmentCommand(Document, geometries, timepoint);
                command.UseAnalysisStore = UseAnalysisStore;
                command.SetScope(ScopeId);
                command.FilterTags = m_tagsToAdd;
                // Numbers count only successful creations: if the first merged result fails to
                // create, the next created segment is still "Merged 1".
                command.Name = $"Merged {createdIds.Count + 1}";
                command.Color = color;
                command.RaiseEvents = false;
                command.PutIntoHistory = false;

                // execute runs only when canExecute passes, and a CreatedObjectId of 0 is treated
                // as nothing created.
                if (command.canExecute() && command.execute() && command.CreatedObjectId != 0)
                {
                    createdIds.Add(command.CreatedObjectId);
                }
            }

            monitor.Worked();

            return createdIds.ToArray();
        }

        /// <summary>
        /// Splits one object by the modification and creates a segment for each resulting part. It
        /// also creates a group when at least two parts were created and CreateGroups is set.
        /// Progress has five steps: one for loading and three for the modification.
        /// </summary>
        private long[] PerformModification(long id, IProgressMonitor monitor)
        {
            monitor.BeginTask(5);

            StorageObject storageObject = null;
            using (var commands = DocumentObjectStore.GetStore(Document, UseAnalysisStore).CreateCommands())
            {
                storageObject = commands.GetObject(id);
                storageObject.Geometries = commands.GetGeometry(id).ToList();
                storageObject.Tags = commands.GetTags(id).ToList();
            }

            if (monitor.IsCanceled) // Check pipeline before regionmask modification happens
                return new long[0];

            monitor.Worked();

            // An object with no geometry skips the modification and produces no ids.
            if (storageObject == null || storageObject.Geometries == null || storageObject.Geometries.Count == 0)
            {
                monitor.Done();
                return new long[0];
            }

            var splittedRegionMaks = RegionMaskOperations3D.PerformModification(storageObject, ModificationSettings, monitor.Token);

            monitor.Worked(3);

            if (monitor.IsCanceled || splittedRegionMaks.Length == 0)  // Check pipeline before creating new objects
                return new long[0];

            // Erosion and Opening keep " Part" and "Parts". ExtractInclusions uses " Inclusion"
            // and "Inclusions". The four cases listed first drop the word from part names but keep
            // "Parts" for the group.
            var fullName = " Part";
            var groupName = "Parts";
            switch (ModificationSettings.Modification)
            {
                case AdvancedObjectModification.FillInclusions:
                case AdvancedObjectModification.Dilation:
                case AdvancedObjectModification.Closing:
                case AdvancedObjectModification.Skeleton:
                    fullName = string.Empty;
                    break;
                case AdvancedObjectModification.ExtractInclusions:
                    fullName = " Inclusion";
                    groupName = "Inclusions";
                    break;
            }

            // Each source tag name is carried over and the command description is appended, so
            // parts keep the original tags.
            var tags = storageObject.Tags.Select(tag => tag.Name).Concat(m_tagsToAdd).ToArray();

            var ids = new System.Collections.Generic.List<long>();
            int splitCounter = 1;
            foreach (var splitted in splittedRegionMaks)
            {
                var geometries = new System.Collections.Generic.List<Geometry>();
                foreach (var slice in splitted.RegionMasks)
                    geometries.Add(new RegionMaskGeometry(slice.Value, slice.Key));

                CreateSegmentCommand command = new CreateSegmentCommand(Document, geometries, storageObject.Bounds.T1);
                command.UseAnalysisStore = UseAnalysisStore;
                command.SetScope(ScopeId);
                command.FilterTags = tags;
                // For a source named "Cell", a single Erosion part is "Cell Part" and a single
                // Dilation part is "Cell". Two Erosion parts are "Cell  Part 1" and "Cell  Part
                // 2", with two spaces because the word has its own leading space. The counter
                // advances for each part even if that part's creation fails.
                command.Name = splittedRegionMaks.Length == 1 ? $"{storageObject.Name}{fullName}" : $"{storageObject.Name} {fullName} {splitCounter++}";
                command.Color = storageObject.Color;
                command.RaiseEvents = false;
                command.PutIntoHistory = false;

                if (command.canExecute() && command.execute() && command.CreatedObjectId != 0)
                {
                    ids.Add(command.CreatedObjectId);
                }
            }

            if (ids.Count == 0)
                return new long[0];

            // The group's id is appended after the part ids, and for Erosion the group is named
            // "Cell Parts".
            if (ids.Count > 1 && CreateGroups)
            {
                CreateGroupCommand command = new CreateGroupCommand(Document, ScopeId, ids.ToArray());
                command.UseAnalysisStore = UseAnalysisStore;
                command.FilterTags = tags;
                command.GroupName = $"{storageObject.Name} {groupName}";
                command.Color = storageObject.Color;
                command.RaiseEvents = false;
                command.PutIntoHistory = false;

                if (command.canExecute() && command.execute() && command.CreatedObjectId != 0)
                {
                    ids.Add(command.CreatedObjectId);
                }
            }

            return ids.ToArray();
        }
    }
}
