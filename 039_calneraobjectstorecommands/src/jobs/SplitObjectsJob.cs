/*
 * Splits objects by running an ObjectSplitter on prepared splits inside one
 * AsyncExchangeObjectsCommand, so the whole split is undone as a single step. The order matters:
 * the command is registered with the browser, the splitter runs, created ids are announced, the
 * exchange data is handed to the command, and the command is then marked finished.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands.convert;
using calnera.browser.commands;

namespace calnera.objectstore.commands.jobs;

/// <summary>
/// Splitting Objects Job
/// </summary>
public class SplitObjectsJob : DocumentJob
{
	#region members

	private ObjectSplitter m_splitter;
	private ObjectSplit[] m_splits;
	/// <summary>
	/// This is passed to the command, and it also decides whether the command receives the modified
	/// ids.
	/// </summary>
	private bool m_removeOriginals;
	#endregion

	#region constructors
	/// <summary>
	/// job constructor
	/// </summary>
	/// <param name="splitter">the object splitter</param>
	public SplitObjectsJob(ObjectSplitter splitter, ObjectSplit[] splits, bool removeOriginals)
	  : base(splitter.Document)
	{
		m_splitter = splitter;
		m_splits = splits;
		m_removeOriginals = removeOriginals;

		//change job name accordingly
		Name = "Splitting objects";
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
		// With nothing to split, no command is created and the job succeeds.
		if (m_splits == null || m_splits.Length == 0)
        {
            return JobResult.Success;
        }

		var splitCommand = new AsyncExchangeObjectsCommand(m_splitter.Document, "Split objects");
		splitCommand.RemoveOriginals = m_removeOriginals;
        splitCommand.UseAnalysisStore = m_splitter.UseAnalysisStore;
		// If the browser rejects the command, the job fails before splitting. commandFinished is
		// not called, because the try block is never entered.
		if (!Browser.ExecuteCommand(splitCommand))
        {
            return JobResult.Failed;
        }

		try
		{
			var exchangeObjectsData = m_splitter.RunSplitter(m_splits, monitor);
			ModifiedIds = exchangeObjectsData.ModifiedObjectIds;
			CreatedIds = exchangeObjectsData.CreatedObjectIds;

			if (CreatedIds != null && CreatedIds.Length > 0)
			{
				m_splitter.Document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Created, CreatedIds, m_splitter.UseAnalysisStore));
			}
            // When originals are kept, the command gets no modified ids. ModifiedIds still exposes
            // the ids copied just above.
            if (m_removeOriginals == false)
            {
				exchangeObjectsData.ModifiedObjectIds = null;
            }

			splitCommand.NotifyFinished(exchangeObjectsData);
		}
		finally
		{
			// This runs even when the splitter throws, so the command never stays open on the
			// stack.
			Document.getCommandStack().commandFinished(splitCommand);
		}
		return JobResult.Success;
	}
    #endregion
}
