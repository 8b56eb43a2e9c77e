namespace Zenlelio.Micro.Copilot.Interfaces
{
    /// <summary>
    /// A request of the copilot web view, with its response once one is set.
    /// </summary>
    public interface IWebResourceRequestedArgs
    {
        IWebResourceRequest Request { get; }

        IWebResourceResponse Response { get; set; }
    }

    public interface IWebResourceRequest
    {
        string Uri { get; }
    }

    public interface IWebResourceResponse
    {
        int StatusCode { get; set; }
    }
}
