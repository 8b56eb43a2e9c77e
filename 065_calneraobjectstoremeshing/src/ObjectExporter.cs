/*
 * Exports chosen objects as mesh files. RunExport sorts the ids in the settings into segment and
 * surface objects, meshes segments in parallel and reads stored surface meshes, then hands the
 * combined geometries to ObjFileWriter, either as one file or one file per frame. The constructor
 * must run first: it copies the image pixel size into the shared settings used by the mesher and
 * computes the axis scaling passed to the writer. Progress and cancellation flow through one
 * monitor across all phases.
 */
using calnera.browser;
using calnera.browser.image;
using static calnera.Browser;
using calnera.eve;
using calnera.eve.support;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.meshing.Service;
using Microsoft.Extensions.Logging;
using SharpDX;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Log = Microsoft.Extensions.Logging.LogManager;

#nullable enable

namespace calnera.objectstore.meshing
{
    public class ObjectExporter
    {
        private readonly ObjectExportSettings m_settings;
        private readonly string m_targetFile;
        private readonly IImage5D m_image;
        private readonly Document m_document;
        private readonly bool m_useAnalysis;
        /// <summary>
        /// Scope of the exported image; stored surfaces carrying another scope are skipped in
        /// FetchSurfaces.
        /// </summary>
        private readonly ScopeID m_scopeID;
        private Vector3 m_datasetOffset;
        private Vector3 m_datasetDimensions;
        /// <summary>
        /// Per-axis scaling from CalculateVoxelScaling, passed to every ObjFileWriter call.
        /// </summary>
        private Vector3 m_volumeSizeScaling;
        private IMeshService? m_meshService;

        private ILogger Logger => Log.GetLogger(typeof(ObjectExporter));

        public ObjectExporter(Document document, IImage5D image, ObjectExportSettings settings, bool useAnalysis, string targetFile)
        {
            m_settings = settings;
            m_targetFile = targetFile;
            m_image = image;
            m_document = document;
            m_useAnalysis = useAnalysis;
            m_meshService = MeshServices.For(document, useAnalysis);

            var bounds = image.Bounds;
            m_datasetOffset = new Vector3(bounds.X, bounds.Y, bounds.Z);
            m_datasetDimensions = new Vector3(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
            m_scopeID = document.GetObjectStoreFactory(useAnalysis).GetScopeID(image);

            // Written into the caller's settings object, so the same instance later handed to
            // ObjectMesher carries the image pixel size.
            m_settings.PixelSize = m_image.PixelSize;

            CalculateVoxelScaling();
        }

        /// <summary>
        /// ObjectIds must be set, as it is dereferenced without a null check. Ids that are neither
        /// segments nor surfaces are dropped silently, an empty result returns Successful without
        /// creating any file, and cancellation is checked only after both gathering phases.
        /// </summary>
        public ObjectExportResult RunExport(IProgressMonitor monitor)
        {
            // The progress total is 300 units per requested id, so 4 ids give 1200.
            monitor.BeginTask(string.Empty, m_settings.ObjectIds!.Count * 100 * 3);

            long[] ids = m_settings.ObjectIds.ToArray();

            List<long> segmentIDs = new();
            List<long> surfaceIDs = new();
            using (var objectCommands = m_document.GetObjectStoreFactory(m_useAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.Objects).CreateCommands())
            {
                // The loop pairs types[i] with ids[i], relying on the result following the order
                // of ids.
                int[] types = objectCommands.GetObjectTypes(ids);
                for (int i = 0; i < ids.Length; ++i)
                {
                    switch (types[i])
                    {
                        case 30: // segment object
                            segmentIDs.Add(ids[i]);
                            break;
                        case 70: // surface object
                            surfaceIDs.Add(ids[i]);
                            break;
                    }
                }
            }

            ObjectGeometry[] dcMeshes = ConvertObjectsDC(monitor, segmentIDs);
            var surfaceMeshes = FetchSurfaces(monitor, surfaceIDs);

            if (monitor.IsCanceled)
                return ObjectExportResult.Canceled;

            var objectsToExport = new List<ObjectGeometry>();
            objectsToExport.AddRange(dcMeshes);
            objectsToExport.AddRange(surfaceMeshes);

            if (objectsToExport.Count == 0)
                return ObjectExportResult.Successful;

            return m_settings.SplitByTimepoint ? RunExportSplit(monitor, objectsToExport) : RunExportSingle(monitor, objectsToExport);
        }

        private ObjectExportResult RunExportSplit(IProgressMonitor monitor, List<ObjectGeometry> objectsToExport)
        {
            try
            {
                monitor.Task = "Writing to file...";

                // Groups come out in the order their frames first appear; each group goes to its
                // own file.
                var objectsSplitByTimepoint = objectsToExport.GroupBy(geo => geo.Frame).ToList();
                var pixelSize = m_image.PixelSize;
                var pixelSizeVector = new Vector3((float)pixelSize.X, (float)pixelSize.Y, (float)pixelSize.Z);
                int currentIndex = 1;
                int count = objectsSplitByTimepoint.Count;
                foreach (var group in objectsSplitByTimepoint)
                {
                    monitor.Task = $"Writing to file ({currentIndex}/{count}) ...";
                    string dir = Path.GetDirectoryName(m_targetFile)!;
                    // Frames are zero-based but named one-based: target dir\cells.obj with frame 0
                    // gives dir\cells_t1.obj.
                    string filename = dir + "\\" + Path.GetFileNameWithoutExtension(m_targetFile) + "_t" + (group.Key + 1) + Path.GetExtension(m_targetFile);
                    filename = LocationService.CreateUniqueFilename(filename);

                    ObjFileWriter.ExportObjects(monitor, m_volumeSizeScaling, filename, group.ToList(), pixelSizeVector);
                    currentIndex++;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Any failure stops the remaining groups; files already written for earlier frames
                // are left in place.
                Logger.Error("Error trying to export geometry: Insufficient rights to access given file.");
                return ObjectExportResult.Failed;
            }
            catch (Exception ex)
            {
                Logger.Error("Error trying to export geometry: " + ex.ToString());
                return ObjectExportResult.Failed;
            }

            return ObjectExportResult.Successful;
        }

        /// <summary>
        /// Writes the geometries of every frame into the single target file, with the same error
        /// handling as the split path.
        /// </summary>
        private ObjectExportResult RunExportSingle(IProgressMonitor monitor, List<ObjectGeometry> objectsToExport)
        {
            try
            {
                monitor.Task = "Writing to file...";

                var pixelSize = m_image.PixelSize;
                var pixelSizeVector = new Vector3((float)pixelSize.X, (float)pixelSize.Y, (float)pixelSize.Z);
                ObjFileWriter.ExportObjects(monitor, m_volumeSizeScaling, m_targetFile, objectsToExport, pixelSizeVector);
            }
            catch (UnauthorizedAccessException)
            {
                Logger.Error("Error trying to export geometry: Insufficient rights to access given file.");
                return ObjectExportResult.Failed;
            }
            catch (Exception ex)
            {
                Logger.Error("Error trying to export geometry: " + ex.ToString());
                return ObjectExportResult.Failed;
            }

            return ObjectExportResult.Successful;
        }

        /// <summary>
        /// Results are gathered in a ConcurrentBag from parallel workers, so their order does not
        /// follow ids.
        /// </summary>
        private ObjectGeometry[] ConvertObjectsDC(IProgressMonitor monitor, List<long> ids)
        {
            var meshingResults = new ConcurrentBag<ObjectGeometry>();
            // The guard tests the full requested set rather than ids, so an empty ids list still
            // reaches the loop with no items.
            if (m_settings.ObjectIds != null && m_settings.ObjectIds.Count == 0)
                return Array.Empty<ObjectGeometry>();

            monitor.Task = "Meshing objects...";
            var parallelMonitor = new ParallelProgressMonitor(monitor);
            var commandFac = m_document.GetObjectStoreFactory(m_useAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.Objects);

            var parallelOptions = new ParallelOptions();
            parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;
            // Each worker gets its own commands object from CreateCommands and disposes it in the
            // final delegate, so no commands instance is shared between threads.
            Parallel.ForEach(ids, parallelOptions, commandFac.CreateCommands,
                (segmentId, state, commands) =>
                {
                    if (parallelMonitor.IsCanceled)
                    {
                        // Stop prevents new iterations from starting; ones already running still
                        // finish.
                        state.Stop();
                        return commands;
                    }

                    // Ids that do not load as a SegmentObject are skipped without any progress
                    // reported.
                    if (commands.GetObject(segmentId) is SegmentObject segment)
                    {
                        segment.Geometries = commands.GetGeometry(segmentId).ToList();
                        var geoInstance = ObjectMesher.GetGeoInstance(segment, m_settings, new MeshingProgressMonitor(parallelMonitor));
                        if (geoInstance != null)
                        {
                            // The frame comes from the bounds' T1 value; the name stays empty.
                            var objGeo = new ObjectGeometry(segment.Id, segment.Bounds.T1, string.Empty, geoInstance);
                            meshingResults.Add(objGeo);
                        }
                        else
                        {
                            // Without a mesh, the 100 units for this id are credited directly
                            // here.
                            parallelMonitor.Worked(100);
                        }
                    }

                    return commands;
                },
                (commands) =>
                {
                    commands.Dispose();
                });

            return meshingResults.ToArray();
        }

        /// <summary>
        /// Reads stored surface meshes one by one through a single store and command set, crediting
        /// 100 units per id whether it is used or skipped. Cancellation discards everything
        /// gathered so far.
        /// </summary>
        private List<ObjectGeometry> FetchSurfaces(IProgressMonitor monitor, List<long> ids)
        {
            var result = new List<ObjectGeometry>();
            if (m_settings.ObjectIds != null && m_settings.ObjectIds.Count == 0)
                return new List<ObjectGeometry>();

            var storeFact = m_document.GetObjectStoreFactory(m_useAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.Objects);
            using (var store = storeFact.CreateStore())
            {
                using (var commands = store.CreateCommands())
                {
                    monitor.Task = "Fetching surface objects...";

                    foreach (var surfaceID in ids)
                    {
                        if (monitor.IsCanceled)
                            return new List<ObjectGeometry>();

                        var surface = commands.GetObject(surfaceID) as SurfaceObject;
                        if (surface is not null)
                            surface.Mesh = commands.GetSurfaceMesh(surfaceID);
                        // Missing objects, non-surface objects, surfaces without a mesh, and
                        // surfaces from a different scope are all skipped.
                        if (surface is null || surface.Mesh is null || surface.ScopeID != m_scopeID)
                        {
                            monitor.Worked(100);
                            continue;
                        }

                        GeometryInstance geoInstance = MeshSerialization.DeserializeMesh(surface.Mesh, m_image, MeshSerialization.GetLegacySurfacePosition(m_image)).Geometry!;
                        // The stored int ARGB colour becomes 0..1 components, so red 255 gives
                        // 1.0, the inverse of ObjectGeometry.Color.
                        var surfaceColor = System.Drawing.Color.FromArgb(surface.Color);
                        geoInstance.SurfaceColor = (Color3)new Vector3(surfaceColor.R / 255f, surfaceColor.G / 255f, surfaceColor.B / 255f);

                        var objGeo = new ObjectGeometry(surface.Id, surface.Bounds.T1, string.Empty, geoInstance);
                        result.Add(objGeo);
                        monitor.Worked(100);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Normalises the image size by its largest axis, so sizes 200, 100 and 50 give 1, 0.5 and
        /// 0.25, then stores OneOver of that vector as the export scaling.
        /// </summary>
        private void CalculateVoxelScaling()
        {
            // Calculate physical dimension.
            var bounds = m_image.Bounds;
            var physDim = new Vector3((float)bounds.SizeX, (float)bounds.SizeY, (float)bounds.SizeZ);
            var maxDim = Math.Max(physDim.X, Math.Max(physDim.Y, physDim.Z));
            physDim = physDim / maxDim;

            m_volumeSizeScaling = physDim.OneOver();
        }
    }
}
