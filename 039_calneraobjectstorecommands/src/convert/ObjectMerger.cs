/*
 * Merges segment objects frame by frame into new segments built from 3D region masks. RunMerger
 * calls MergeFrame once per frame and gathers the source ids as modified and the new ids as
 * created. MergeFrame reads each object's geometry from the store and builds 3D masks in one of
 * two ways. With MergeOverlapping set, each object's mask is kept separate and then merged;
 * otherwise all geometry is unioned into one mask and split into connected components. Each
 * resulting mask is then created as a new segment with the configured scope, tags and colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.commands.convert
{
    public class ObjectMerger
    {
        public Document Document { get; set; }
        public ScopeID ScopeId { get; set; }
        public string[] FilterTags { get; set; }
        public int Color { get; set; }
        public bool UseRandomColor { get; set; }
        public bool UseAnalysisStore { get; set; }
        public bool MergeOverlapping { get; set; }

        private static string TAG_MERGED = KnownObjectTags.Edited;
        private string[] m_tagsToAdd;

        internal ExchangeObjectsData RunMerger(Dictionary<int, ObjectWithBounds[]> objects, IProgressMonitor monitor)
        {
            // The edited tag is always added; Union also drops duplicates, so a filter tag equal
            // to it appears once.
            m_tagsToAdd = FilterTags != null ? FilterTags.Union(new[] { TAG_MERGED }).ToArray() : new[] { TAG_MERGED };

            var modifiedObjectIds = new List<long>();
            var createObjectIds = new List<long>();
            // One progress unit per frame, each handed to a sub-monitor.
            monitor.BeginTask("Merging objects", objects.Count);

            foreach (var group in objects)
            {
                var newIds = MergeFrame(group.Key, group.Value, new SubProgressMonitor(monitor, 1));
                // A frame's results are kept unless cancellation happened with nothing created; a
                // frame cancelled after creating two segments still reports its sources and those
                // two ids.
                if (!monitor.IsCanceled || newIds.Length > 0)
                {
                    modifiedObjectIds.AddRange(group.Value.Select(value => value.Id).ToArray());
                    createObjectIds.AddRange(newIds);
                }

                if (monitor.IsCanceled)
                {
                    break;
                }
            }

            var result = new ExchangeObjectsData
            {
                ModifiedObjectIds = modifiedObjectIds.ToArray(),
                CreatedObjectIds = createObjectIds.ToArray()
            };

            return result;
        }

        private long[] MergeFrame(int frame, ObjectWithBounds[] objects, IProgressMonitor monitor)
        {
            if (objects == null || objects.Length == 0)
            {
                monitor.Done();
                return new long[0];
            }

            if (monitor.IsCanceled)
            {
                return new long[0];
            }

            // Three units: reading the geometry, merging the masks, and creating the segments.
            monitor.BeginTask("Merging planes", 3);

            var subMonitor = new SubProgressMonitor(monitor, 1);
            subMonitor.BeginTask(objects.Length);

            RegionMask3D[] masks;
            if (MergeOverlapping)
            {
                var regionMasks = new List<RegionMask3D>();

                using (var commands = DocumentObjectStore.GetStore(Document, UseAnalysisStore).CreateCommands())
                {
                    foreach (var obj in objects)
                    {
                        var geometryList = commands.GetGeometry(obj.Id);

                        if (monitor.IsCanceled)
                        {
                            return new long[0];
                        }

                        // Each object becomes its own 3D mask, built from its bounds and geometry,
                        // so the merge step sees one mask per object.
                        regionMasks.Add(obj.Bounds.GetRegionMask(geometryList));
                        subMonitor.Worked();
                    }
                }

                masks = RegionMaskOperations3D.Merge(regionMasks, monitor.Token).ToArray();

                monitor.Worked(1);
            }
            else
            {
                var regionMask = new RegionMask3D();

                using (var commands = DocumentObjectStore.GetStore(Document, UseAnalysisStore).CreateCommands())
                {
                    foreach (var obj in objects)
                    {
                        var geometryList = commands.GetGeometry(obj.Id);

                        if (monitor.IsCanceled)
                        {
                            return new long[0];
                        }

                        foreach (var geom in geometryList)
                        {
                            // Every geometry is placed on the first plane of its bounds in one
                            // shared mask.
                            regionMask.Union(geom.GetRegionMask(), geom.Bounds.Z1);
                        }

                        if (monitor.IsCanceled)
                        {
                            return new long[0];
                        }

                        subMonitor.Worked();
                    }
                }

                masks = regionMask.ExtractConnectedComponents(true, monitor.Token).ToArray();
                monitor.Worked(1);
            }

            if (monitor.IsCanceled)
            {
                return new long[0];
            }

            var subMonitor2 = new SubProgressMonitor(monitor, 1);
            subMonitor2.BeginTask(masks.Length);

            var lstCreatedIds = new List<long>();

            // Each 3D mask becomes one segment holding one region-mask geometry per plane, keyed
            // by plane.
            foreach (var mask in masks)
            {
                var geometryList = new List<Geometry>();

                foreach (var kvp in mask.RegionMasks)
                {
                    geometryList.Add(new RegionMaskGeometry(kvp.Value, kvp.Key));
                }

                var cmd = new CreateSegmentCommand(Document, geometryList, frame);
                cmd.UseAnalysisStore = UseAnalysisStore;
                cmd.SetScope(ScopeId);
                cmd.FilterTags = m_tagsToAdd;
                // Numbering counts only successful creations, so if the first creation fails the
                // next segment is also named "Merged 1".
                cmd.Name = string.Format("Merged {0}", lstCreatedIds.Count + 1);
                cmd.Color = UseRandomColor ? 0 : Color; // 0 for random color
                // Creations are done without events and without history entries.
                cmd.RaiseEvents = false;
                cmd.PutIntoHistory = false;

                if (cmd.canExecute() && cmd.execute())
                {
                    lstCreatedIds.Add(cmd.CreatedObjectId);
                }

                subMonitor2.Worked();
            }

            return lstCreatedIds.ToArray();
        }
    }
}
