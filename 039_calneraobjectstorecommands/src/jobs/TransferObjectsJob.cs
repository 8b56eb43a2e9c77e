using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.commands.intern;
using calnera.browser.commands;

namespace calnera.objectstore.commands.jobs;

/// <summary>
/// Job to transfer (move or copy) objects dependings on camera view changes
/// </summary>
public class TransferObjectsJob : DocumentJob
{
	#region members
	private AsyncTransferObjectsCommand m_command;
	#endregion

	#region ctor
	/// <summary>
	/// job constructor.
	/// </summary>
	/// <param name="command">the transfer command</param>
	public TransferObjectsJob(AsyncTransferObjectsCommand command) : base(command.ExecutionContext.getDocument())
	{
		m_command = command;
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
        // The command is executed on the stack before the transfer, so it is recorded even if the
        // transfer throws; the finally block then closes it.
        Browser.ExecuteCommand(m_command);
        try
		{
			m_command.TransferObjects(monitor);
		}
		finally
		{
            Document.getCommandStack().commandFinished(m_command);
		}
		return JobResult.Success;
	}
	#endregion
}
