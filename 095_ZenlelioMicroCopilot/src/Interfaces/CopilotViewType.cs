namespace Zenlelio.Micro.Copilot.Interfaces
{
    /// <summary>
    /// The view the copilot window shows.
    /// </summary>
    public enum CopilotViewType
    {
        Start,
        Web,
        Error,
        NoInternet,
        Blocked
    }
}
