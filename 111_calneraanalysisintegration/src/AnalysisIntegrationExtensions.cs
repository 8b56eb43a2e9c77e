/*
 * Extension helpers that unwrap analysis commands to browser commands and find the pipeline
 * operation whose command matches a given browser command.
 */
using System.Linq;
using calnera.analysis.core;
using calnera.browser.commands;

namespace calnera.analysis.integration
{
    public static class AnalysisIntegrationExtensions
    {
        public static Command? GetCommand(this IAnalysisCommand analysisCommand)
        {
            return analysisCommand switch
            {
                Command command => command,
                CommandWrapper wrapper => wrapper.Command,
                _ => null
            };
        }

        public static OperationAdapter? GetOperationForCommand(this Pipeline pipeline, Command command)
        {
            // Each item's command is unwrapped first; returns null when none equals the given
            // command.
            return pipeline.Items.FirstOrDefault(op => op.Command.GetCommand() == command);
        }
    }
}
