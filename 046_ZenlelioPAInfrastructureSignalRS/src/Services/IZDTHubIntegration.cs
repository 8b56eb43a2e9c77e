namespace Zenlelio.PA.Infrastructure.SignalR.Server.Services
{
    /// <summary>
    /// Abstraction to handle/communication with local ZDT database
    /// </summary>
    public interface IZDTHubIntegration
    {
        /// <summary>
        /// Returns the stored settings for the given application id.
        /// </summary>
        string GetSettings(string applicationID);
    }
}
