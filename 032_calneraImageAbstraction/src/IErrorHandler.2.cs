/*
 * Declares handling of warnings given as text and of errors, which returns a solution.
 */
using System.Collections.Concurrent;

namespace calnera.ImageAbstraction
{
	public interface IErrorHandler
	{
		void HandleWarning(string warning);
		ErrorSolution HandleError(ErrorDescription error);
	}
}
