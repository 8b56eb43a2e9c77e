/*
 * Exposes a browser Command to analysis core code as an IAnalysisCommand.
 */
namespace calnera.analysis.integration
{
    using calnera.analysis.core;
    using calnera.browser.commands;

    internal class CommandWrapper(Command command)
        : IAnalysisCommand
    {
        public Command Command { get; } = command;
    }
}
