/*
 * Copies stored objects together with their child trees, once for each target built from a
 * translation and optional frame and plane ranges. Run walks each requested object depth-first on
 * an explicit stack, so children are copied before their parents. Each copy is recorded in a
 * per-target map from source id to copy id. Later parent copies use that map to relink group
 * children and track or trace layouts to the copies of the same target. Objects of the listed type
 * ids are skipped and reported as ignored; names get a numbered copy suffix, and each source's
 * copies can be grouped.
 */
using calnera.objectstore.geometry;
using calnera.objectstore.features;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.commands.convert
{
    internal class CloneObjectHelper
    {
        /// <summary>
        /// Pairs one target translation with the map from source ids to the ids of their copies for
        /// that target.
        /// </summary>
        private class TranslationResult
        {
            private readonly ObjectTranslation m_translation;
            private readonly Dictionary<long, long> m_result = new Dictionary<long, long>();

            public TranslationResult(ObjectTranslation translation)
            {
                m_translation = translation;
            }

            public ObjectTranslation Translation => m_translation;

            public IDictionary<long, long> Results => m_result;

            public void AddResult(long sourceId, long targetId)
            {
                m_result[sourceId] = targetId;
            }

            /// <summary>
            /// Expands the ranges into one translation per frame and plane pair: frames 2..3 with
            /// planes 5..5 give (2, 5) and (3, 5). With both ranges empty, the translation is used
            /// as given. Frame or Plane is only overwritten for a range that isn't empty.
            /// </summary>
            public static IEnumerable<TranslationResult> CreateAll(ObjectTranslation translation, TargetRange frames, TargetRange planes)
            {
                if (frames.IsEmpty && planes.IsEmpty)
                {
                    yield return new TranslationResult(translation);
                    yield break;
                }

                var template = new ObjectTranslation(translation);
                for (int f = frames.From; f <= frames.To; ++f)
                {
                    for (int p = planes.From; p <= planes.To; ++p)
                    {
                        if (!frames.IsEmpty)
                            template.Frame = f;
                        if (!planes.IsEmpty)
                            template.Plane = p;
                        yield return new TranslationResult(new ObjectTranslation(template));
                        // After the first result is built, the frame, plane and location deltas
                        // are cleared on the template, so later results are built without them.
                        if (template.UseFrameDelta)
                            template.FrameDelta = 0;
                        
                        if (template.UsePlaneDelta)
                            template.PlaneDelta = 0;

                        if (template.UseLocationDelta)
                            template.LocationDelta = System.Drawing.Size.Empty;
                    }
                }
            }
        }

        private readonly calnera.browser.Document m_document;
        private readonly List<TranslationResult> m_results;
        private readonly ObjectTranslation m_translation;
        /// <summary>
        /// Ids of the "Clones of" groups, reported after all copies.
        /// </summary>
        private readonly List<long> m_createdGroups;
        private readonly List<long> m_ignored;
        private readonly string m_filterTag;
        private readonly string m_copySuffix;
        /// <summary>
        /// Starting number for copy numbering; see ApplyNameSuffix.
        /// </summary>
        private readonly int m_copyCountingHint;
        private readonly bool m_createGroups;
        /// <summary>
        /// Objects whose type id is in this list are not copied, and their children are not visited
        /// through them.
        /// </summary>
        private readonly int[] m_unsupportedTypes;

        /// <summary>
        /// These three fields are set only while Run(long[], IObjectStoreFactory) is active and are
        /// cleared afterwards; the private methods assume they are set.
        /// </summary>
        private ObjectStoreUpdater m_updater;
        private IObjectStoreCommands m_commands;
        /// <summary>
        /// Ids already copied or ignored in this run, so shared children and repeated requests are
        /// handled once.
        /// </summary>
        private HashSet<long> m_processed;

        public CloneObjectHelper(calnera.browser.Document document, ObjectTranslation translation, CopyObjectsCommand source)
        {
            m_document = document;
            m_translation = translation;
            m_copySuffix = source.CopySuffix;
            m_copyCountingHint = source.CopyCountingHint;
            m_filterTag = source.FilterTag;
            m_createGroups = source.CreateGroups;
            // The targets are fixed at construction, and their order is the order in which each
            // object's copies are inserted.
            m_results = TranslationResult.CreateAll(m_translation, source.FrameRange, source.PlaneRange).ToList();
            m_createdGroups = new List<long>();
            m_ignored = new List<long>();
            m_unsupportedTypes = new int[]
            {
                70,
                40,
                50
            };
        }

        /// <summary>
        /// Returns the copies for every target in target order, followed by the created groups.
        /// </summary>
        public long[] GetCreatedObjects()
        {
            return m_results.SelectMany(x => x.Results.Values).Concat(m_createdGroups).ToArray();
        }

        public long[] GetIgnoredObjects()
        {
            return m_ignored.ToArray();
        }

        public void Run(long[] objectIds, IObjectStoreFactory factory)
        {
            m_processed = new HashSet<long>();
            using (var updater = new ObjectStoreUpdater(factory))
            {
                m_updater = updater;
                m_commands = updater.Commands;
                // The image bounds' 2D location for the translation's scope is written into the
                // master translation and every target. Without an image the offsets stay as they
                // were.
                if (m_translation.UseLocationOffset)
                {
                    var image = m_commands.GetImage(m_document.ImageContainer, m_translation.ScopeId);
                    if (image != null)
                    {
                        m_translation.LocationOffset = image.Bounds.Bounds2D.Location;
                        foreach (var result in m_results)
                            result.Translation.LocationOffset = image.Bounds.Bounds2D.Location;
                    }
                }

                // Each requested id gets its own stack but m_processed is shared, so an id that is
                // also a descendant of an earlier request is copied only once.
                foreach (var id in objectIds)
                {
                    var tasks = new Stack<CloneObjectTask>();
                    tasks.Push(new CloneObjectTask(id));
                    Run(tasks);
                }
                m_updater = null;
                m_commands = null;
                m_processed = null;
            }
        }

        /// <summary>
        /// Post-order traversal: a task stays on the stack while its unprocessed children are
        /// pushed above it. It is copied on a later pass, once none are left, so the child maps
        /// already exist. IsUnchecked turns false once the type is read, so children are fetched
        /// once per task.
        /// </summary>
        private void Run(Stack<CloneObjectTask> tasks)
        {
            while (tasks.Count > 0)
            {
                var copyTask = tasks.Peek();

                if (m_processed.Contains(copyTask.Id))
                {
                    tasks.Pop();
                    continue;
                }

                if (copyTask.IsUnchecked)
                {
                    copyTask.TypeId = m_commands.GetObjectType(copyTask.Id);
                    if (m_unsupportedTypes.Contains(copyTask.TypeId))
                    {
                        // An unsupported object is marked processed and ignored without visiting
                        // its children.
                        m_ignored.Add(copyTask.Id);
                        tasks.Pop();
                        m_processed.Add(copyTask.Id);
                        continue;
                    }
                    copyTask.Children = m_commands.GetChildrenIds(copyTask.Id).ToArray();
                    var pushed = false;
                    foreach (var childId in copyTask.Children.Where(childId => !m_processed.Contains(childId)))
                    {
                        tasks.Push(new CloneObjectTask(childId));
                        pushed = true;
                    }
                    // If every child is already processed, the object is copied in this same pass.
                    if (pushed)
                        continue;
                }

                var task = tasks.Pop();
                m_processed.Add(task.Id);
                RunSingleTask(task);
            }
        }

        /// <summary>
        /// Inserts one copy of the object per target, reusing the same StorageObject and reading
        /// its new id after each insert. The filter tag is added once if it is missing.
        /// </summary>
        private void RunSingleTask(CloneObjectTask copyTask)
        {
            var storageObject = m_commands.GetObject(copyTask.Id);
            storageObject.Geometries = m_commands.GetGeometry(storageObject.Id).ToList();
            storageObject.Tags = m_commands.GetTags(storageObject.Id).ToList();
            var sourceId = storageObject.Id;
            var sourceName = storageObject.Name;

            if (!string.IsNullOrEmpty(m_filterTag) && !storageObject.Tags.Any(x => x.Name == m_filterTag))
                storageObject.Tags.Add(new ObjectTag() { Name = m_filterTag, ScopeID = storageObject.ScopeID });

            var ids = new List<long>();
            foreach (var result in m_results)
            {
                ObjectTranslationHelper.Apply(result.Translation, storageObject);
                // The suffix is applied again for each target, so names count up. With suffix
                // "_copy" and no hint, "Cell" becomes "Cell_copy", then "Cell_copy 2", then
                // "Cell_copy 3".
                ApplyNameSuffix(storageObject);
                m_updater.InsertObject(storageObject);
                result.AddResult(sourceId, storageObject.Id);
                ids.Add(storageObject.Id);

                if (copyTask.Children.Length > 0)
                {
                    // Only children with a copy in this target's map are linked, so ignored
                    // children are left out of the copied group.
                    var childSubset = GetSubset(result.Results, copyTask.Children);
                    if (childSubset.Count > 0)
                    {
                        m_commands.InsertGroupChildren(storageObject.Id, childSubset.Values);
                        m_commands.UpdateParentBounds(storageObject.Id);
                    }
                    // For type ids 40 and 50, the source's layout is read, its ids are translated
                    // through the same child map, and the result is stored on the copy.
                    if (copyTask.TypeId == 40)
                    {
                        var layout = m_commands.GetTrackLayout(copyTask.Id);
                        TrackLayoutFactory.Translate(layout, childSubset);
                        m_commands.InsertTrackLayout(storageObject.Id, layout);
                    }
                    if (copyTask.TypeId == 50)
                    {
                        var layout = m_commands.GetTraceLayout(copyTask.Id);
                        TraceLayoutFactory.Translate(layout, childSubset);
                        m_commands.InsertOrReplaceTraceLayout(storageObject.Id, layout);
                    }
                }
            }

            // One group per source holds its copies across all targets.
            if (m_createGroups)
            {
                var groupCmd = new CreateGroupCommand(m_document, storageObject.ScopeID, ids.ToArray());
                groupCmd.GroupName = string.Format("Clones of {0}", sourceName);
                groupCmd.FilterTag = m_filterTag;
                if (groupCmd.canExecute() && groupCmd.execute())
                {
                    m_createdGroups.Add(groupCmd.CreatedObjectId);
                }
            }
        }

        /// <summary>
        /// With hint 0 and the suffix absent, only the suffix is appended. With a hint and the
        /// suffix absent, the number is added too: "Cell" with hint 5 gives "Cell_copy 5", and with
        /// hint 1 it gives "Cell_copy 2".
        /// </summary>
        private void ApplyNameSuffix(StorageObject storageObject)
        {
            string name = storageObject.Name ?? "Object";
            string suffix = m_copySuffix;
            int suffixPos = name.LastIndexOf(suffix);
            if (suffixPos == -1 && m_copyCountingHint < 1)
            {
                storageObject.Name = name + suffix;
                return;
            }
            int count = m_copyCountingHint < 2 ? 2 : m_copyCountingHint;
            if (suffixPos > 0)
            {
                if (name.Length > suffixPos + suffix.Length)
                {
                    var text = name.Substring(suffixPos + suffix.Length);
                    try
                    {
                        // The name is cut before parsing, so "Cell_copyX" fails to parse and still
                        // becomes "Cell_copy 2", or the hint's number.
                        name = name.Substring(0, suffixPos + suffix.Length);
                        count = System.Convert.ToInt32(text) + 1;
                    }
                    catch (System.Exception) { }
                }
                // else name ends with suffix: Object_copy
            }
            else
            {
                name += suffix;
            }
            storageObject.Name = name + string.Format(" {0}", count);
        }

        /// <summary>
        /// Keeps only keys present in the map: keys [1, 2, 3] with map {1: 10, 3: 30} give {1: 10,
        /// 3: 30}.
        /// </summary>
        private static IDictionary<long, long> GetSubset(IDictionary<long, long> keyValues, long[] keys)
        {
            var subset = new Dictionary<long, long>();
            foreach (var key in keys)
            {
                long id;
                if (keyValues.TryGetValue(key, out id))
                {
                    subset[key] = id;
                }
            }
            return subset;
        }
    }

    /// <summary>
    /// A TypeId of 0 marks a task whose type and children haven't been read yet.
    /// </summary>
    internal class CloneObjectTask
    {
        public readonly long Id;
        public int TypeId;
        public long[] Children;

        public CloneObjectTask(long id)
        {
            Id = id;
            TypeId = 0;
            Children = null;
        }

        public bool IsUnchecked => TypeId == 0;
    }
}
