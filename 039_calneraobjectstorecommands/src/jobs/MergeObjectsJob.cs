using System.Collections.Generic;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands.convert;
using calnera.browser.commands;

namespace calnera.objectstore.commands.jobs;

/// <summary>
/// Merging Objects Job
/// </summary>
public class MergeObjectsJob : DocumentJob
{
	#region members

	private ObjectModificationAnalyzer m_analyzer;
	private ObjectMerger m_merger;
	private bool m_removeOriginals;
	#endregion

	#region constructors
	/// <summary>
	/// job constructor
	/// </summary>
	/// <param name="analyzer">the object analyzer</param>
	/// <param name="merger">the object merger</param>
	/// <param name="removeOriginals">indicates whether the original
	/// objects should be deleted.</param>
	public MergeObjectsJob(ObjectModificationAnalyzer analyzer, ObjectMerger merger, bool removeOriginals)
	  : base(merger.Document)
	{
		m_analyzer = analyzer;
		m_merger = merger;
		m_removeOriginals = removeOriginals;

		// change job name accordingly
		Name = "Merging objects";
	}

	#endregion

	#region properties

	/// <summary>
	/// Accessor for the new segment ids
	/// </summary>
	public long[] ModifiedIds { get; private set; }

	/// <summary>
	/// Accessor for the created segment ids
	/// </summary>
	public long[] CreatedIds { get; private set; }

	#endregion

	#region methods

	/// <summary>
	/// Runs the given process monitor.
	/// </summary>
	/// <param name="monitor">The monitor.</param>
	/// <returns></returns>
	public override JobResult run(IProgressMonitor monitor)
	{
		Dictionary<int, ObjectWithBounds[]> originalObjects = m_analyzer.ObjectsByFrame;

		// Nothing to merge counts as success and leaves no entry on the command stack.
		if (originalObjects == null || originalObjects.Count == 0)
		{
			return JobResult.Success;
		}

		var mergeCommand = new AsyncExchangeObjectsCommand(m_merger.Document, "Merge objects");
		mergeCommand.RemoveOriginals = m_removeOriginals;
		mergeCommand.UseAnalysisStore = m_merger.UseAnalysisStore;
		Browser.ExecuteCommand(mergeCommand);

		try
		{
			var exchangeObjectsData = m_merger.RunMerger(originalObjects, monitor);
			ModifiedIds = exchangeObjectsData.ModifiedObjectIds;
			CreatedIds = exchangeObjectsData.CreatedObjectIds;

			if (CreatedIds != null && CreatedIds.Length > 0)
			{
				m_merger.Document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Created, CreatedIds, m_merger.UseAnalysisStore));
			}
			// When originals are kept they were not changed, so their ids are cleared before undo
			// data is handed over.
			if (m_removeOriginals == false)
			{
				exchangeObjectsData.ModifiedObjectIds = null;
			}

			mergeCommand.NotifyFinished(exchangeObjectsData);
		}
		finally
		{
			// Runs even if merging throws, so the stack never keeps a pending asynchronous
			// command.
			Document.getCommandStack().commandFinished(mergeCommand);
		}
		return JobResult.Success;
	}

	#endregion
}
