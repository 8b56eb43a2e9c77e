using System.Linq;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands.intern;
using calnera.browser.commands;

namespace calnera.objectstore.commands.jobs;

/// <summary>
/// Job to remove a tag from a document or analysis store
/// </summary>
public class RemoveTagJob : DocumentJob
{
	#region members

	private long[] m_tags;
	private bool m_useAnalysis;

	#endregion

	#region ctors

	/// <summary>
	/// job constructor.
	/// </summary>
	/// <param name="document">The document.</param>
	/// <param name="useAnalysis">use the analysis store</param>
	/// <param name="tags">ids of the tags to remove</param>
	public RemoveTagJob(Document document, bool useAnalysis, long[] tags)
	  : base(document)
	{
		m_tags = tags;
		m_useAnalysis = useAnalysis;

		//change job name accordingly
		Name = "Remove Tags";
	}

	#endregion

	#region methods

	/// <summary>
	/// Runs the given process monitor.
	/// </summary>
	/// <param name="monitor">The monitor.</param>
	/// <returns></returns>
	public override JobResult run(IProgressMonitor monitor)
	{
		var command = new AsyncRemoveTagCommand(Document);
		// The command goes on the stack before any tag is removed, so the removed tags and rules
		// it collects can be restored by undo.
		Document.executeCommand(command);
		try
		{
			return RunCore(monitor, command);
		}
		finally
		{
			// Events are raised even after a failure so views match the tags already removed.
			command.RaiseChangedEvents();
			Document.getCommandStack().commandFinished(command);
		}
	}

	private JobResult RunCore(IProgressMonitor monitor, AsyncRemoveTagCommand command)
	{
		var objectStore = DocumentObjectStore.GetStore(Document, m_useAnalysis);
		if (objectStore == null) { return JobResult.Failed; }

		using (var store = objectStore.CreateStore())
		using (var access = store.CreateCommands())
		{
			monitor.BeginTask(m_tags.Length);
			foreach (var tagId in m_tags)
			{
				var tag = access.GetTagName(tagId);
				// Ids without a name are skipped and still take no progress step.
				if (tag == null) { continue; }

				monitor.Task = tag;

				var objectIds = access.GetObjectIdsByTagId(tagId).ToArray();
				if (objectIds.Length > 0)
				{
					access.RemoveTag(objectIds, tagId);
					command.InternalAddTag(tagId, tag, objectIds);
				}

				var rules = access.GetTagStyleRules(tagId).ToArray();
				if (rules.Length > 0)
				{
					var objectTag = new ObjectTag() { Id = tagId, Name = tag };
					foreach (var rule in rules)
					{
						// The tag is put on each rule before it is removed so undo can restore the
						// rule with its tag.
						rule.Tag = objectTag;
						access.RemoveStyleRule(rule.Id);
					}
					command.InternalAddStyles(rules);
				}

				monitor.Worked();
			}
		}
		return JobResult.Success;
	}

	#endregion
}
