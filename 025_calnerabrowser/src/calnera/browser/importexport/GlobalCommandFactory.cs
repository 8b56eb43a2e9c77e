using System.Collections.Generic;
using calnera.browser.commands;

namespace calnera.browser.commands
{
    /// <summary>
    /// The command factories the plug-ins register by command id; getCommand asks the factory
    /// registered for the id (null when none is).
    /// </summary>
    public class GlobalCommandFactory : ICommandFactory
    {
        private readonly Dictionary<string, ICommandFactory> m_factories = new Dictionary<string, ICommandFactory>();

        public void registerFactory(string commandId, ICommandFactory factory)
        {
            lock (m_factories)
                m_factories[commandId] = factory;
        }

        public Command getCommand(string commandId, IContext context)
        {
            ICommandFactory factory;
            lock (m_factories)
                if (commandId == null || !m_factories.TryGetValue(commandId, out factory))
                    return null;
            return factory.getCommand(commandId, context);
        }
    }
}

namespace calnera
{
    public static partial class Browser
    {
        /// <summary>The command factories of the plug-ins, by command id.</summary>
        public static GlobalCommandFactory GlobalCommandFactory { get; } = new GlobalCommandFactory();
    }
}
