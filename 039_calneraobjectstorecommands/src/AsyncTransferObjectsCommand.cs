/*
 * Marks TransferObjectsCommand as asynchronous through IAsynchronousCommand, keeping its
 * constructor and execute behaviour by delegating directly to the base class.
 */
using calnera.browser;
using calnera.browser.commands;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// Async version of transfer objects command
	/// </summary>
    public class AsyncTransferObjectsCommand : TransferObjectsCommand, IAsynchronousCommand
    {
		public AsyncTransferObjectsCommand(Document document, ScopeID taretScopeId) : base(document, taretScopeId)
		{
		}

		public override bool execute()
		{
			return base.execute();
		}
	}
}
