/*
 * Supplies the running agent's version as a string; AgentUpdater and OTACValidator parse it with
 * System.Version and compare it against installer and package versions.
 */
namespace Zenlelio.PA.App.Service
{
    public interface IVersionHelper
    {
        /// <summary>
        /// Gets the current assembly version number of the agent. 
        /// The version number for the produce file version has to be provided in the format "x.y.z.*" so that it can be correctly parsed.  
        /// </summary>
        /// <returns>The current agent version number</returns>
        string GetCurrentAgentVersion();
    }
}
