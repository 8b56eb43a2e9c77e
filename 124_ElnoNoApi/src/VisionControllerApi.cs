/*
 * Declares one vision-open operation in synchronous and asynchronous form. It takes three optional
 * string lists and returns a VisionDownloadList, either directly or inside ApiResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    
    public interface IVisionControllerApiSync : IApiAccessor
    {

        /// <returns>VisionDownloadList</returns>
        VisionDownloadList VisionControllerVisionOpen (List<string> datasets = null, List<string> pipelines = null, List<string> analysisjobs = null);

        /// <returns>ApiResponse of VisionDownloadList</returns>
        ApiResponse<VisionDownloadList> VisionControllerVisionOpenWithHttpInfo (List<string> datasets = null, List<string> pipelines = null, List<string> analysisjobs = null);
        
    }
  
    /// <summary>
    /// The async form adds a final optional CancellationToken and wraps the result in Task. All
    /// three lists default to null, so a call may supply any subset of them, naming the later ones
    /// when earlier ones are skipped.
    /// </summary>
    public interface IVisionControllerApiAsync : IApiAccessor
    {
        
        /// <returns>Task of VisionDownloadList</returns>
        System.Threading.Tasks.Task<VisionDownloadList> VisionControllerVisionOpenAsync (List<string> datasets = null, List<string> pipelines = null, List<string> analysisjobs = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (VisionDownloadList)</returns>
        System.Threading.Tasks.Task<ApiResponse<VisionDownloadList>> VisionControllerVisionOpenWithHttpInfoAsync (List<string> datasets = null, List<string> pipelines = null, List<string> analysisjobs = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        
    }
  
}
