/*
 * Result severities numbered 0 to 3 from OK to Error, with Canceled at 8.
 */
namespace calnera.analysis.core
{
    public enum OperationResultSeverity
    {
	    OK = 0,
	    Info = 1,
	    Warning = 2,
	    Error = 3,
	    Canceled = 8,
    }
}
