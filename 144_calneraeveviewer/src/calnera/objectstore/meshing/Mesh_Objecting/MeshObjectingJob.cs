/*
 * Runs the surface conversion as a document job. A dummy MeshObjectingCommand is recorded first,
 * then MeshObjecter.Convert does the work, and the created ids are handed to the command so its
 * undo and redo can delete or restore them. commandFinished is always called afterward. A
 * SurfaceId of 0 ends the job with Ok and no command.
 */
using calnera.browser.commands;
using calnera.browser.image;
using calnera.browser.interop;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using System;

namespace calnera.objectstore.meshing.Mesh_Objecting
{
    /// <summary>
    /// Converts a surface mesh into one or more segment objects.
    /// </summary>
    public class MeshObjectingJob : DocumentJob
    {
        public DocumentStorageType Storage { get; private set; }

        public long SurfaceId { get; private set; }

        public long[] CreatedIds { get; private set; }

        public MeshObjectingJob(calnera.browser.Document document, DocumentStorageType storage, long surfaceId)
            : base(document)
        {
            Storage = storage;
            SurfaceId = surfaceId;
            Name = "Converting surface";
        }
        
        public override JobResult run(IProgressMonitor monitor)
        {
            if (SurfaceId == 0)
                return JobResult.Ok;

            // create dummy command
            MeshObjectingCommand command = new MeshObjectingCommand(Document);
            // NotifyFinished copies this flag to its delete command, so undo acts on the same
            // store.
            command.UseAnalysisStore = Storage == DocumentStorageType.Analysis;

            // execute and record dummy command
            if (!calnera.Browser.ExecuteCommand(command))
                return JobResult.Cancel;
            
            // do the actual conversion
            try
            {
                CreatedIds = MeshObjecter.Convert(Document, Storage, SurfaceId, monitor);
                command.NotifyFinished(CreatedIds);
            }
            finally
            {
                // Runs even if Convert throws; NotifyFinished is then skipped, and the command's
                // undo and redo return false.
                Document.getCommandStack().commandFinished(command);
            }

            return JobResult.Ok;
        }
    }
}
