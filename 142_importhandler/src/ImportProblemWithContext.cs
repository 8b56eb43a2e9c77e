/*
 * An ImportProblem that also carries the ImportHandlerContext used to reach the target document.
 */
using importexportcore.util;
using calnera.MediaHandler;

namespace importhandler
{
	public class ImportProblemWithContext : ImportProblem
	{
		public ImportHandlerContext ImportContext;

		public ImportProblemWithContext(TargetFileInfo targetFileInfo)
			: base(targetFileInfo)
		{
		}
	}
}
