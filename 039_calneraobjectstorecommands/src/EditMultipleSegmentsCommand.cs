/*
 * Applies an edited set of segment geometries to several existing segment objects. It merges the
 * geometries per Z plane into 3D region masks, pairs each mask with the nearest unclaimed object,
 * replaces geometry on matched objects whose mask differs, creates new segments for unmatched
 * masks and marks leftover objects deleted. execute performs this mapping once, drops its input,
 * raises add and remove events, writes the geometry and runs the optional StyleRuleCmd. undo and
 * redo never recompute anything. They replay the recorded UndoInfo entries and flip the deleted
 * flag of AddedObjects and RemovedObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.objectstore.commands.convert;
using calnera.objectstore.commands.utils;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.commands
{
    public class EditMultipleSegmentsCommand : AbstractObjectCommand
    {
        /// <summary>
        /// Set to null by execute once the mapping is done.
        /// </summary>
        private long[] m_objectIds = new long[0];
        public string CustomName { get; set; } = string.Empty;
        /// <summary>
        /// Format applied to the running counter: with the counter at 4, the next new segment gets
        /// the suffix " #005".
        /// </summary>
        public string NameSuffix { get; set; } = " #{0:D3}";
        public string Description { get; set; } = "Edit segment";
        /// <summary>
        /// Replaced by the scope of the first input object. Both new segments and the tag lookup
        /// use this value.
        /// </summary>
        private ScopeID m_scopeId = new ScopeID(-1);

        /// <summary>
        /// Holds one entry for each matched object whose geometry actually changed.
        /// </summary>
        private UndoInfo[] m_undoInfos = new UndoInfo[0];
        private ICollection<Geometry> m_geometries;

        public long[] AddedObjects { get; private set; } = new long[0];
        public long[] RemovedObjects { get; private set; } = new long[0];

        /// <summary>
        /// geometries is not checked here; canExecute rejects null or empty input.
        /// </summary>
        public EditMultipleSegmentsCommand(calnera.browser.Document document, long[] objectIds, ICollection<Geometry> geometries) : base(document)
        {
            if (objectIds == null)
            {
                throw new ArgumentNullException("objectIds");
            }
            if (objectIds.Length == 0)
            {
                throw new ArgumentException("At least one object has to be provided.");
            }
            m_objectIds = objectIds;
            m_geometries = geometries;
        }

        public string Tag { get; set; }

        public override string getDescription()
        {
            return Description;
        }

        public UndoableCommand StyleRuleCmd { get; set; }

        // Liefert Objekt-IDs der Segmente, deren Geometrie aktualisiert wurden.
        public long[] ModifiedObjects
        {
            // Lists only objects whose geometry was replaced; created and deleted objects are in
            // AddedObjects and RemovedObjects.
            get => [.. m_undoInfos.Select(info => info.ObjectId)];
        }

        public override bool canExecute()
        {
            if (!base.canExecute())
            {
                return false;
            }
            if (m_geometries == null || m_geometries.Count == 0)
            {
                return false;
            }
            return true;
        }

        public override bool canUndo()
        {
            return m_undoInfos != null;
        }

        public override bool execute()
        {
            // Ausgabedaten erzeugen
            PerformGeometryMapping();
            // Eingangsdaten können jetzt freigegeben werden.
            m_objectIds = null;
            // After this the mapping cannot be run again. redo depends only on the recorded
            // results.
            m_geometries = null;

            // Hinzugefügte Objekte melden
            if (AddedObjects.Length > 0)
            {
                RaiseObjectsAdded(AddedObjects);
            }

            // Entfernte Objekte melden
            if (RemovedObjects.Length > 0)
            {
                RaiseObjectsRemoved(RemovedObjects);
            }

            // false selects NewGeometries. This write happens after the add and remove events have
            // been raised.
            ReplaceGeometry(false);

            // StyleRule wird am Ende der Methode Execute() ausgeführt.
            if (StyleRuleCmd != null && !StyleRuleCmd.execute())
            {
                return false;
            }
            return true;
        }

        private void PerformGeometryMapping()
        {
            // Input geometries are grouped by their bounds' Z1, and each plane's list is handed to
            // the merger.
            var merger = new GeometriesMerger(
                m_geometries.GroupBy(x => x.Bounds.Z1).ToDictionary(
                    g => g.Key,
                    g => (ICollection<Geometry>)g.ToList()));
            merger.ProcessPlaneGeometries(new NullProgressMonitor());

            // Each merged RegionMask3D becomes the geometry of one output object, built from its
            // RegionMasks entries.
            var masks = merger.MergedGeometries;

            // Fall: Alle Objekte sind gelöscht
            if (masks == null || masks.Count == 0)
            {
                // Alle Segmente als gelöscht markieren
                this.RemovedObjects = m_objectIds;
                // With no merged output, every input segment is marked deleted and no geometry is
                // rewritten.
                using (var objectStore = GetObjectStoreCommands())
                {
                    objectStore.SetDeletedObjects(true, RemovedObjects);
                }
                return;
            }

            var tags = string.IsNullOrWhiteSpace(this.Tag) ? new string[0] : new string[] { this.Tag };
            string customName = CustomName;

            int timePoint;
            StorageObject[] objects;

            int maxSuffix = 0;
            using (var objectStore = GetObjectStoreCommands())
            {
                objects = objectStore.GetObjects(m_objectIds).ToArray();
                // Hilfsnamen ermitteln
                if (string.IsNullOrEmpty(customName))
                {
                    // The first object's name supplies the base name and the starting counter when
                    // no CustomName is set.
                    StorageObjectNameSuffix.ExtractBaseName(objects[0].Name, out customName, out maxSuffix);
                }
                m_scopeId = objects[0].ScopeID;
                timePoint = objects[0].Bounds.T1;
                // Only objects that share the first object's scope and start time take part. Other
                // input objects are neither mapped nor deleted.
                objects = [.. objects.Where(obj => obj.ScopeID == m_scopeId && obj.Bounds.T1 == timePoint)];
                foreach (var obj in objects)
                {
                    obj.Geometries = objectStore.GetGeometry(obj.Id).ToArray();
                    obj.Tags = [.. objectStore.GetTags(obj.Id)];
                    StorageObjectNameSuffix.ExtractBaseName(obj.Name, out string baseName, out int suffix);
                    // If extraction yields base "Cell" with suffixes 2 and 7, maxSuffix becomes 7,
                    // and the next new segment is named "Cell #008" under the default NameSuffix.
                    if (customName == baseName)
                    {
                        maxSuffix = Math.Max(maxSuffix, suffix);
                    }
                }
                // New segments receive Tag together with the tag names of the first object.
                tags = [.. tags.Union(objects[0].Tags.Select(tag => tag.Name))];
            }

            // Zuordnung der Geometrienmasken zu den Objekten suchen
            var mapping = new GeometryObjectsMapping(masks, objects);


            // Einträge für die Undo-Operation erzeugen und Änderungen vornehmen
            var undoInfos = new List<UndoInfo>();
            var addedObjects = new List<long>();

            foreach (var mask in masks)
            {
                // Matched objects are written only when their current region mask differs from the
                // merged one.
                if (mapping.MaskToObjectMapping.TryGetValue(mask, out StorageObject obj))
                {
                    // Nur Aktualisieren, wenn es sich um einen Unterschied handelt

                    if (!RegionMaskOperations3D.AreEqual(mask, obj.GetRegionMask()))
                    {
                        bool updateTag = false;
                        if (!string.IsNullOrEmpty(Tag))
                        {
                            // The flag is set only when the object lacks Tag, so undo removes only
                            // tags that this command added.
                            updateTag = obj.Tags.All(tag => tag.Name != Tag);
                        }

                        undoInfos.Add(new UndoInfo()
                        {
                            ObjectId = obj.Id,
                            UpdateTag = updateTag,
                            OldGeometries = obj.Geometries,
                            NewGeometries = mask.RegionMasks
                                .Select(entry => new RegionMaskGeometry(entry.Value, entry.Key)).ToList<Geometry>()
                        });
                    }
                }
                else
                {
                    // Objekt nicht gefunden => neues Objekt anlegen
                    var geometries = mask.RegionMasks.Select(entry => new RegionMaskGeometry(entry.Value, entry.Key)).ToList<Geometry>();
                    // The creation bypasses history and events; its id is recorded in AddedObjects
                    // and reported by this command instead.
                    var command = new CreateSegmentCommand(m_document, geometries, timePoint)
                    {
                        Name = customName + string.Format(NameSuffix, ++maxSuffix),
                        AddSuffix = false,
                        FilterTags = tags,
                        UseAnalysisStore = UseAnalysisStore,
                        PutIntoHistory = false,
                        RaiseEvents = false
                    };
                    command.SetScope(m_scopeId);
                    if (command.canExecute())
                    {
                        // A creation that cannot run or fails is skipped without an error.
                        if (m_document.executeCommand(command))
                        {
                            addedObjects.Add(command.CreatedObjectId);
                        }
                    }
                }
            }
            m_undoInfos = undoInfos.ToArray();
            AddedObjects = addedObjects.ToArray();

            // Nicht abgedeckte Objekte als gelöscht markiert
            if (masks.Count < objects.Length)
            {
                RemovedObjects = [.. objects
#pragma warning disable CS0252
                            .Where(obj => !mapping.ObjectToMaskMapping.ContainsKey(obj))
#pragma warning restore CS0252
                            .Select(obj => obj.Id)];
                using (var objectStore = GetObjectStoreCommands())
                {
                    objectStore.SetDeletedObjects(true, RemovedObjects);
                }
            }
        }

        /// <summary>
        /// Repeats the recorded outcome: added objects are undeleted, removed objects are deleted
        /// again, the new geometry is rewritten and the style rule is redone.
        /// </summary>
        public override bool redo()
        {
            if (AddedObjects.Length > 0)
            {
                using (var factory = this.GetObjectStoreCommands())
                {
                    factory.SetDeletedObjects(false, AddedObjects);
                }
                RaiseObjectsAdded(AddedObjects);
            }
            if (RemovedObjects.Length > 0)
            {
                using (var factory = this.GetObjectStoreCommands())
                {
                    factory.SetDeletedObjects(true, RemovedObjects);
                }
                RaiseObjectsRemoved(RemovedObjects);
            }
            ReplaceGeometry(false);

            return StyleRuleCmd?.redo() ?? true;
        }

        /// <summary>
        /// Runs in reverse order of execute: the style rule is undone first, and a failure there
        /// stops the undo before any store change.
        /// </summary>
        public override bool undo()
        {
            if (m_undoInfos == null)
            {
                return false;
            }

            if (StyleRuleCmd != null)
            {
                if (!StyleRuleCmd.undo())
                {
                    return false;
                }
            }

            if (AddedObjects.Length > 0)
            {
                using (var factory = this.GetObjectStoreCommands())
                {
                    factory.SetDeletedObjects(true, AddedObjects);
                }
                RaiseObjectsRemoved(AddedObjects);
            }
            if (RemovedObjects.Length > 0)
            {
                using (var factory = this.GetObjectStoreCommands())
                {
                    factory.SetDeletedObjects(false, RemovedObjects);
                }
                RaiseObjectsAdded(RemovedObjects);
            }
            ReplaceGeometry(true);
            return true;
        }

        /// <summary>
        /// For each recorded object, removes all geometry, inserts either the old or the new set,
        /// adds or removes Tag when needed and recomputes bounds. All affected ids go into one
        /// change event.
        /// </summary>
        private void ReplaceGeometry(bool undo)
        {
            if (m_undoInfos.Length == 0)
            {
                return;
            }

            ISet<long> changedObjectIds = new HashSet<long>();
            using (var factory = GetObjectStoreCommands())
            {
                // No tag lookup happens when Tag is empty. In that case tags are left untouched.
                ObjectTag newTag = string.IsNullOrEmpty(Tag) ? null : factory.FindCreateTag(Tag, m_scopeId);
                foreach (UndoInfo info in m_undoInfos)
                {
                    var geo = undo ? info.OldGeometries : info.NewGeometries;
                    factory.RemoveGeometries(info.ObjectId);
                    factory.BulkInsertGeometry(info.ObjectId, geo, true);
                    if (newTag != null && info.UpdateTag)
                    {
                        if (undo)
                        {
                            factory.RemoveTag(info.ObjectId, newTag.Id);
                        }
                        else
                        {
                            factory.AddTags(info.ObjectId, [newTag.Id]);
                        }
                    }
                    // The returned ancestor ids and the object itself are collected, so each id is
                    // reported once.
                    var parents = factory.UpdateAncestorAndSelfBounds(info.ObjectId);
                    changedObjectIds.UnionWith(parents);
                    changedObjectIds.Add(info.ObjectId);
                }
            }
            RaiseObjectsChanged([.. changedObjectIds]);
        }

        /// <summary>
        /// Snapshot of one object's geometry before and after the edit, plus whether Tag was added
        /// to it.
        /// </summary>
        private class UndoInfo
        {
            public long ObjectId;
            public bool UpdateTag;
            public ICollection<Geometry> NewGeometries;
            public ICollection<Geometry> OldGeometries;
        }

        /// <summary>
        /// Greedy one-to-one pairing of masks and objects by the distance between the centers of
        /// their bounds. The two dictionaries always mirror each other.
        /// </summary>
        private class GeometryObjectsMapping
        {
            public Dictionary<RegionMask3D, StorageObject> MaskToObjectMapping { get; } = [];
            public Dictionary<StorageObject, RegionMask3D> ObjectToMaskMapping { get; } = [];

            public GeometryObjectsMapping(ICollection<RegionMask3D> masks, ICollection<StorageObject> objects)
            {
                // With either side empty nothing is paired, so every mask becomes a new segment.
                if (masks.Count == 0 || objects.Count == 0)
                {
                    return;
                }

                // Ziel: Die benachbarten Masken/Objekte zusammenzufassen
                // Strategietrick: Die größere Menge in einen Octree organisieren.
                //                 Danach werden die Elemente der kleineren Menge zugeordnet.

                if (masks.Count >= objects.Count)
                {
                    // Maskenoctree erzeugen
                    var maskTree = RegionMask3DOctreeCreator.CreateOctree(masks);
                    // Zuordnung durchführen
                    PerformMapping(objects, maskTree, obj => new OctreeNodeBounds(obj.Bounds), mask => mask.GetBounds(), ObjectToMaskMapping, MaskToObjectMapping);
                }
                else
                {
                    // Objectoctree erzeugen
                    var objectTree = StorageObjectOctreeCreator.CreateOctree(objects);

                    // Zuordnung durchführen
                    PerformMapping(masks, objectTree, mask => mask.GetBounds(), obj => new OctreeNodeBounds(obj.Bounds), MaskToObjectMapping, ObjectToMaskMapping);
                }
            }

            // Versucht Typ A und Typ B miteinander zu Paaren
            private void PerformMapping<TypeA, TypeB>(ICollection<TypeA> sources, OctreeNode<TypeB> octree,
                                                      Func<TypeA, OctreeNodeBounds> typeABounds,
                                                      Func<TypeB, OctreeNodeBounds> typeBBounds,
                                                      Dictionary<TypeA, TypeB> typeAToB,
                                                      Dictionary<TypeB, TypeA> typeBToA)
                where TypeB : class
            {
                // Sources are handled in order. Each source claims the closest target not yet
                // claimed, so an earlier source can take a target that a later one would have
                // preferred.
                foreach (TypeA source in sources)
                {
                    TypeB target = null;
                    double currentDistance = double.PositiveInfinity;
                    var bounds = typeABounds(source);
                    // Nodes come with a distance from the source bounds. Once a node's distance
                    // exceeds the best center distance found, the search for this source ends.
                    foreach (OctreeNodeWithDistance<TypeB> node in octree.GetNodesInRange(
                        bounds, double.PositiveInfinity, true))
                    {
                        // Bounds mit zu großem Abstand
                        if (node.Distance > currentDistance)
                        {
                            break;
                        }
                        foreach (TypeB potentialTarget in node.Objects)
                        {
                            // Option: Ist das Objekt schon von einem anderen Objekte reserviert?
                            if (!typeBToA.ContainsKey(potentialTarget))
                            {
                                var targetBounds = typeBBounds(potentialTarget);
                                // Speichert das Zielobjekt, wenn es sich näher am Quellobjekt befindet als der bisher zu nahe Partner
                                double distance = CalculateDistance(bounds, targetBounds);
                                if (distance < currentDistance)
                                {
                                    currentDistance = distance;
                                    target = potentialTarget;
                                }
                            }
                        }
                    }
                    // target stays null when no unclaimed target was found, and the source remains
                    // unmapped.
                    if (target != null)
                    {
                        typeAToB[source] = target;
                        typeBToA[target] = source;
                    }
                }
            }

            /// <summary>
            /// Euclidean distance between box centers. For example, X 0..2, Y 0..2, Z 0..0 has
            /// center (1, 1, 0), and X 4..6, Y 0..2, Z 0..0 has center (5, 1, 0), giving a distance
            /// of 4.
            /// </summary>
            private double CalculateDistance(OctreeNodeBounds sourceBounds, OctreeNodeBounds targetBounds)
            {
                // Zentren berechnen
                double sourceX = 0.5 * (sourceBounds.X1 + sourceBounds.X2);
                double sourceY = 0.5 * (sourceBounds.Y1 + sourceBounds.Y2);
                double sourceZ = 0.5 * (sourceBounds.Z1 + sourceBounds.Z2);
                double targetX = 0.5 * (targetBounds.X1 + targetBounds.X2);
                double targetY = 0.5 * (targetBounds.Y1 + targetBounds.Y2);
                double targetZ = 0.5 * (targetBounds.Z1 + targetBounds.Z2);
                // Euklidischen Abstand berechnen und zurückgeben.
                double deltaX = targetX - sourceX;
                double deltaY = targetY - sourceY;
                double deltaZ = targetZ - sourceZ;
                return Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);
            }
        }
    }
}
