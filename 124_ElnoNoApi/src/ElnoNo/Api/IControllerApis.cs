using ElnoNo.Client;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ICacheControllerControllerApi : ICacheControllerControllerApiSync, ICacheControllerControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IConfigControllerApi : IConfigControllerApiSync, IConfigControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetAttachmentControllerApi : IDatasetAttachmentControllerApiSync, IDatasetAttachmentControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetDatasetGroupControllerApi : IDatasetDatasetGroupControllerApiSync, IDatasetDatasetGroupControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetGroupDatasetGroupControllerApi : IDatasetGroupDatasetGroupControllerApiSync, IDatasetGroupDatasetGroupControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetImageControllerApi : IDatasetImageControllerApiSync, IDatasetImageControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IExportJobControllerApi : IExportJobControllerApiSync, IExportJobControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IImageBookmarkControllerApi : IImageBookmarkControllerApiSync, IImageBookmarkControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IImageControllerApi : IImageControllerApiSync, IImageControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IImageRendererControllerApi : IImageRendererControllerApiSync, IImageRendererControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IImportJobControllerApi : IImportJobControllerApiSync, IImportJobControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IOauth2ControllerApi : IOauth2ControllerApiSync, IOauth2ControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IPipelineControllerApi : IPipelineControllerApiSync, IPipelineControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ITileserverControllerApi : ITileserverControllerApiSync, ITileserverControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IUserControllerApi : IUserControllerApiSync, IUserControllerApiAsync
    {

    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IWorkflowRunControllerApi : IWorkflowRunControllerApiSync, IWorkflowRunControllerApiAsync
    {

    }

}
