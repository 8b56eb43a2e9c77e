/*
 * Declares methods that take error and warning strings, and read-only collections that expose
 * them.
 */
using System.Collections.Generic;

namespace calnera.analysis.core
{
    public interface ISettingsErrorHandler
    {
        IReadOnlyCollection<string> Errors { get; }
        IReadOnlyCollection<string> Warnings { get; }

        void Error(string error);

        void Warning(string warning);
    }
}
