/*
 * Gathers the object ids of every scope named in the constructor from the document store (the
 * false flag means the analysis store is not used) and deletes them all through one
 * DeleteObjectsCommand run by the browser. The whole deletion is therefore a single command on the
 * command stack.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.browser.commands;
using calnera.objectstore.features;

namespace calnera.objectstore.commands.jobs;

/// <summary>
/// Job to delete all objects in a document / for one image
/// </summary>
public class DeleteAllObjectsJob : DocumentJob
{
	#region members

	private string[] m_scopeIds;

	#endregion

	#region constructors

	/// <summary>
	/// DeleteAllObjectsJob constructor
	/// </summary>
	/// <param name="document">associated document</param>
	public DeleteAllObjectsJob(Document document, string[] scopeIds)
	  : base(document)
	{
		Name = "Delete all objects";

		m_scopeIds = scopeIds;
	}

	#endregion

	#region overrides

	/// <summary>
	/// run the the entire job
	/// </summary>
	/// <param name="monitor"></param>
	/// <returns></returns>
	public override JobResult run(IProgressMonitor monitor)
	{
		using (var objectStoreAccess = DocumentObjectStore.GetStore(Document, false).CreateCommands())
		{
			monitor.Task = "Deleting objects...";
			// The task has one unit per scope id plus one extra unit that is never worked
			// explicitly; Done at the end finishes the task.
			monitor.BeginTask(1 + m_scopeIds.Length);

			var objectIds = new System.Collections.Generic.List<long>();

			foreach (var scopeId in m_scopeIds)
			{
				var image = Document.ImageContainer.GetImage(scopeId);
				ScopeID? scope = objectStoreAccess.GetScopeID(image);
				// An image with no scope in the store contributes no ids but still advances the
				// progress.
				if (scope.HasValue)
				{
					objectIds.AddRange(objectStoreAccess.GetObjectIdsForScopeId(scope.Value));
				}
				monitor.Worked();
			}

			// If no scope has any objects, no command is created, and the job still reports
			// Success.
			if (objectIds.Count > 0)
			{
				var cmd = new DeleteObjectsCommand(Document);
				cmd.SetObjectIds(objectIds);
				Browser.ExecuteCommand(cmd);
			}

			monitor.Done();
		}
		return JobResult.Success;
	}
	#endregion
}
