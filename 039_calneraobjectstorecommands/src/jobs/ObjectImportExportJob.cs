/*
 * Copies objects between the document's store and a file, in the direction set by whichever
 * constructor was used. Files ending in ".swc" are read or written by SWCTraceInputOutput. Any
 * other file is opened as an SQLite object store and copied with ExportCopyObjectHelper. An import
 * registers an AsyncImportObjectsCommand with the browser before loading, gives it the created ids
 * afterwards and marks it finished in the finally block. That command then deletes the imported
 * objects on undo and restores them on redo. An export registers no command.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.jobs;
using calnera.objectstore.commands.intern;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.sqlite;
using calnera.objectstore.commands.trace;

namespace calnera.objectstore.commands.jobs;

/// <summary>
/// Job to load / save Segments from / to file storage
/// </summary>
public class ObjectImportExportJob : DocumentJob
{
	#region members

	private readonly bool m_useAnalysisStore;
	private readonly string m_filename;
	/// <summary>
	/// On export this is the scope of the first selection, or null when the selection collection is
	/// empty. On import it is always null.
	/// </summary>
	private readonly ScopeID? m_sourceScopeId;
	private readonly ObjectImportExportMode m_mode;
	private readonly ScopeID m_targetScopeId;
	/// <summary>
	/// Only the export constructor sets this, so it is null on import. Only the trace export reads
	/// it.
	/// </summary>
	private readonly ICollection<Selection> m_selections;

	#endregion

	#region ctr

	/// <summary>
	/// Constructor for exporting / saving objects
	/// </summary>
	/// <param name="sourceDocument">source document</param>
	/// <param name="useAnalysisStore">use analysis database</param>
	/// <param name="targetFile">filename of stored segments file</param>
	public ObjectImportExportJob(
			Document sourceDocument,
			ICollection<Selection> selections,
			bool useAnalysisStore,
			string targetFile)
	  : base(sourceDocument)
	{
		m_filename = targetFile;
		m_useAnalysisStore = useAnalysisStore;
		m_sourceScopeId = selections.FirstOrDefault()?.ScopeId;
		m_targetScopeId = new ScopeID(0);
		m_mode = ObjectImportExportMode.DocumentToFile;
		m_selections = selections;
		Name = "Export objects";
	}
	/// <summary>
	/// Constructor for importing / loading objects
	/// </summary>
	/// <param name="sourceFile">filename of stored segments file</param>
	/// <param name="targetDocument">target document</param>
	public ObjectImportExportJob(
			string sourceFile,
			Document targetDocument,
			ScopeID targetScopeId,
			bool useAnalysisStore)
	  : base(targetDocument)
	{
		m_filename = sourceFile;
		m_useAnalysisStore = useAnalysisStore;
		m_sourceScopeId = null;
		m_targetScopeId = targetScopeId;
		m_mode = ObjectImportExportMode.FileToDocument;
		Name = "Import objects";
	}

	#endregion

	#region overrides
	/// <summary>
	/// Run method of job
	/// </summary>
	/// <param name="monitor"></param>
	/// <returns></returns>
	public override JobResult run(IProgressMonitor monitor)
	{
		// objectStore holds the SQLite store opened from m_filename and is the only store closed
		// in the finally block. fileStore holds the document's store returned by
		// DocumentObjectStore.GetStore.
		IObjectStoreFactory objectStore = null;
		IObjectStoreFactory fileStore = null;

        AsyncImportObjectsCommand importCmd = null;
		try
		{
			fileStore = DocumentObjectStore.GetStore(Document, m_useAnalysisStore);
            if (m_mode == ObjectImportExportMode.DocumentToFile)
            {
                // The extension is lower-cased first, so ".SWC" is matched too.
                if (m_filename.ToLower().EndsWith(".swc"))
                {
					return RunTraceExportCore(m_filename, fileStore, monitor);
                }
                else
                {
                    // On export the document store is the source and the SQLite file is the
                    // target.
                    objectStore = ObjectStoreFactory.FromSQLiteFile(m_filename);
				    return RunCore(fileStore, objectStore, null, monitor);
                }
            }
            else
            {
                if (m_filename.ToLower().EndsWith(".swc"))
                {
					// The command goes onto the stack before any object is loaded. The ids are
					// attached to it later, in RunTraceImportCore.
					importCmd = new AsyncImportObjectsCommand(Document);
					Browser.ExecuteCommand(importCmd);
                    return RunTraceImportCore(m_filename, fileStore, importCmd, monitor);
                }
                else
                {
                    objectStore = ObjectStoreFactory.FromSQLiteFile(m_filename, CreateFactoryFlags.None);
					importCmd = new AsyncImportObjectsCommand(Document);
					Browser.ExecuteCommand(importCmd);
                    // The source and target are swapped relative to export, and the import command
                    // is passed so RunCore can fill in its ids.
                    return RunCore(objectStore, fileStore, importCmd, monitor);
                }

            }
		}
		finally
		{
            // Only imports have a command to finish. This still runs if loading throws, so the
            // stack is not left with an open command.
            if (importCmd != null)
			    Document.getCommandStack().commandFinished(importCmd);
			objectStore?.Close(true);
		}
	}

	private JobResult RunTraceExportCore(string filename, IObjectStoreFactory source, IProgressMonitor monitor)
	{
        // With no source scope, nothing is written, yet the job still reports Success.
        if (m_sourceScopeId != null)
        {
            IImage5D image = null;
            using (var commands = source.CreateCommands())
            {
                image = commands.GetImage(Document.ImageContainer, m_sourceScopeId.Value);
            }
            // If the image cannot be resolved, the default pixel size is used for the SWC output.
            var pixelSize = image != null ? image.PixelSize : PixelSize.Default;

            SWCTraceInputOutput.WriteSWC(filename, source, m_selections, pixelSize, monitor);
        }

		return JobResult.Success;
	}

	private JobResult RunTraceImportCore(string filename, IObjectStoreFactory target, AsyncImportObjectsCommand command, IProgressMonitor monitor)
	{
		// The translation carries the chosen target scope, so loaded objects are attached to that
		// image.
		var translation = new ObjectTranslation() { ScopeId = m_targetScopeId };
		var ids = SWCTraceInputOutput.LoadSWC(filename, Document, target, translation, monitor);
		command.SetObjectIds(ids);

		// The created event is raised only when ids exist. The tag event is raised on every
		// import.
		if ((ids != null) && (ids.Length > 0))
		{
			Document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Created, ids, m_useAnalysisStore));
		}
		Document.RaiseObjectTagChanged(new ObjectTagArgs(m_useAnalysisStore));

		return JobResult.Success;
	}

	private JobResult RunCore(IObjectStoreFactory source, IObjectStoreFactory target, AsyncImportObjectsCommand command, IProgressMonitor monitor)
	{
		var translation = new ObjectTranslation() { ScopeId = m_targetScopeId };
		var helper = new ExportCopyObjectHelper(source, target, translation);

        // The bounds are a default SelectionBounds. The scope is the first selection's scope on
        // export and null on import.
        helper.CopyRegion(m_sourceScopeId, new SelectionBounds(), monitor);

		// On export command is null, so this block must stay limited to the import direction.
		if (m_mode == ObjectImportExportMode.FileToDocument)
		{
			var ids = helper.GetCreatedIds();
			command.SetObjectIds(ids);

			if ((ids != null) && (ids.Length > 0))
			{
				Document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Created, ids, m_useAnalysisStore));
			}
			Document.RaiseObjectTagChanged(new ObjectTagArgs(m_useAnalysisStore));
		}
		return JobResult.Success;
	}

	#endregion
}
