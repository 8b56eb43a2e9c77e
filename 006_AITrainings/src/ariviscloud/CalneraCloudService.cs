/*
 * Client for the cloud dataset and workflow-run REST APIs, sharing one HttpClient whose bearer
 * header follows the authentication model. The constructor sets the header from the current token
 * and subscribes to property changes, so a login, refresh or logout elsewhere changes every later
 * request. Each method first awaits EnsureAccessTokenIsValidAsync, which may refresh the token or
 * open a login and thereby replace the header. The REST methods then send JSON, deserialise the
 * body on success, and throw with the status code and response text otherwise.
 * UploadFileToAzureBlobAsync takes a SAS URL and writes a local file straight to Azure Blob
 * Storage, reporting bytes through the progress callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

using calnera.browser.cloud;

using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace AITrainings.ariviscloud;

internal class CalneraCloudService : ICalneraCloudService
{
    public CalneraCloudService(IAuthenticationSupport auth)
    {
        m_auth = auth;

        // The endpoint roots are fixed here from the base URL, so a later BaseUrl change on the
        // authentication model does not move them.
        m_documentBaseUrl = auth.BaseUrl + "/api/documents/ariviscloud/datasets/v1";
        m_workflowRunBaseUrl = auth.BaseUrl + "/api/workflow_run/workflowruns";
        var httpHandler = new HttpClientHandler();
        m_httpClient = new HttpClient (httpHandler);

        // The handler is attached before the initial token is read, so a token change arriving
        // between the two steps still updates the header.
        auth.PropertyChanged += OnAuthentication_PropertyChanged;
        SetAccessToken (auth.AccessToken);
    }

    public async Task<bool> AreFilesProcessedAsync(Guid[] fileIds, CancellationToken token = default)
    {
        // Validation runs before the request is built, so a header set by a refresh or login is
        // already in place. This is the only method here that passes its cancellation token to the
        // validation.
        await m_auth.EnsureAccessTokenIsValidAsync(token);

        // The request is serialised as an object with one fileIds array, and a successful body is
        // read as a single boolean.
        var fileIdsRequest = new { fileIds = fileIds };
        HttpResponseMessage response = await m_httpClient.PostAsJsonAsync(m_documentBaseUrl + "/files/processed-status", fileIdsRequest, token);

        try
        {
            if (response.IsSuccessStatusCode)
            {
                bool result = await response.Content.ReadFromJsonAsync<bool>(token);
                return result;
            }

            string contents = await response.Content.ReadAsStringAsync(token);
            throw new Exception($"Failed to check file processing status. Status: {response.StatusCode}, Error: {contents}");
        }
        finally
        {
            // The response is disposed both after the body has been read and when an exception is
            // thrown.
            response?.Dispose();
        }
    }

    public async Task<DatasetResponse> CreateDatasetAsync(CreateDatasetRequest request)
    {
        await m_auth.EnsureAccessTokenIsValidAsync();

        HttpResponseMessage response = await m_httpClient.PostAsJsonAsync(m_documentBaseUrl, request);

        try
        {
            if (response.IsSuccessStatusCode)
            {
                DatasetResponse? resultObject = await response.Content.ReadFromJsonAsync<DatasetResponse>(m_jsonOptions);
                return resultObject!;
            }

            string contents = await response.Content.ReadAsStringAsync();
            throw new Exception($"Failed to create dataset. Status: {response.StatusCode}, Error: {contents}");
        }
        finally
        {
            response?.Dispose();
        }
    }

    public async Task<PagedDatasetResponse> GetAllDatasetsAsync(
        int pageNumber = 1,
        int pageSize = 10,
        string sort = "name",
        string search = "")
    {
        await m_auth.EnsureAccessTokenIsValidAsync();
        // Example: the defaults produce ?page[number]=1&page[size]=10&sort=name. The search term
        // is appended only when it is non-empty.
        string url = $"{m_documentBaseUrl}?page[number]={pageNumber}&page[size]={pageSize}&sort={sort}";
        if (!string.IsNullOrEmpty(search))
        {
            url += $"&search={search}";
        }

        HttpResponseMessage response = await m_httpClient.GetAsync(url);

        try
        {
            if (response.IsSuccessStatusCode)
            {
                var receive = await response.Content.ReadFromJsonAsync<PagedDatasetResponse>(m_jsonOptions);
                // Missing data or meta in a successful body are filled in, so callers can read
                // Data.Count and Meta without null checks. The created meta echoes the requested
                // page with a total count of zero, and a null body yields a fresh
                // PagedDatasetResponse.
                if (receive != null && receive.Data == null)
                {
                    receive.Data = new List<DatasetResponse>();
                }
                if (receive != null && receive.Meta == null)
                {
                    receive.Meta = new PagedDatasetMeta { PageNumber = pageNumber, PageSize = pageSize, TotalCount = 0 };
                }

                return receive ?? new PagedDatasetResponse();
            }

            string contents = await response.Content.ReadAsStringAsync();
            throw new Exception($"Failed to get datasets. Status: {response.StatusCode}, Error: {contents}");
        }
        finally
        {
            response?.Dispose();
        }
    }

    public async Task<SasTokenResponse> AddFileToDatasetAsync(CreateDatasetFileRequest request)
    {
        await m_auth.EnsureAccessTokenIsValidAsync();

        // Registers the named file on the dataset; the reply is read as a SAS token response for
        // that file.
        HttpResponseMessage response = await m_httpClient.PostAsJsonAsync(m_documentBaseUrl + "/uploads/files", request);

        try
        {
            if (response.IsSuccessStatusCode)
            {
                SasTokenResponse? sasTokenResponse = await response.Content.ReadFromJsonAsync<SasTokenResponse>(m_jsonOptions);
                return sasTokenResponse!;
            }

            string contents = await response.Content.ReadAsStringAsync();
            throw new Exception($"Failed to get upload token. Status: {response.StatusCode}, Error: {contents}");
        }
        finally
        {
            response?.Dispose();
        }
    }

    public async Task<SasTokenResponse> AddAnnotationFileToDatasetAsync(CreateDatasetAnnotationFileRequest request)
    {
        await m_auth.EnsureAccessTokenIsValidAsync();

        // Same sequence as the image upload, but this request also names the referenced image and
        // its class list.
        HttpResponseMessage response = await m_httpClient.PostAsJsonAsync(m_documentBaseUrl + "/uploads/annotations", request);

        try
        {
            if (response.IsSuccessStatusCode)
            {
                SasTokenResponse? sasTokenResponse = await response.Content.ReadFromJsonAsync<SasTokenResponse>(m_jsonOptions);
                return sasTokenResponse!;
            }

            string contents = await response.Content.ReadAsStringAsync();
            throw new Exception($"Failed to get annotation upload token. Status: {response.StatusCode}, Error: {contents}");
        }
        finally
        {
            response?.Dispose();
        }
    }

    public async Task<bool> UploadFileToAzureBlobAsync(string sasUrl, string localFilePath, IProgress<long>? progress = null, CancellationToken cancellation = default)
    {
        // The blob client is built from the SAS URL alone with no credential, so the shared
        // HttpClient header plays no part in this upload.
        await m_auth.EnsureAccessTokenIsValidAsync();
        var blobClient = new BlobClient(new Uri(sasUrl));

        var options = new BlobUploadOptions()
        {
            ProgressHandler = progress
        };

        using FileStream fileStream = File.OpenRead(localFilePath);
        var response = await blobClient.UploadAsync(fileStream, options, cancellation);
        // The result is true unless the raw response from the blob service is marked as an error.
        return !response.GetRawResponse().IsError;
    }

    public async Task<StartMlTrainingResponse> StartMlTrainingAsync(StartMlTrainingRequest request)
    {
        await m_auth.EnsureAccessTokenIsValidAsync();
        // Training starts go to the workflow-run root rather than the documents root, under the
        // same bearer header.
        HttpResponseMessage response = await m_httpClient.PostAsJsonAsync(m_workflowRunBaseUrl + "/ml/training", request);

        try
        {
            if (response.IsSuccessStatusCode)
            {
                StartMlTrainingResponse? startTrainingResponse = await response.Content.ReadFromJsonAsync<StartMlTrainingResponse>(m_jsonOptions);
                return startTrainingResponse!;
            }

            string contents = await response.Content.ReadAsStringAsync();
            throw new Exception($"Failed to start ML training. Status: {response.StatusCode}, Error: {contents}");
        }
        finally
        {
            response?.Dispose();
        }
    }

    private void OnAuthentication_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only AccessToken changes touch the header; username and authenticated-flag notifications
        // are ignored. The sender's current token is read on each notification, so the last change
        // wins.
        if (e.PropertyName == "AccessToken")
        {
            if (sender is IAuthenticationSupport auth)
            {
                SetAccessToken (auth.AccessToken);
            }
        }
    }

    private void SetAccessToken(string? accessToken)
    {
        if (accessToken != null)
        {
            // DefaultRequestHeaders applies to every later request on the shared client, including
            // requests from other methods running at the same time.
            m_httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        }
        else
        {
            // A null token removes the header entirely, so requests made after a logout go out
            // without authorization.
            m_httpClient.DefaultRequestHeaders.Authorization = null;
        }
    }

    /// <summary>
    /// Case-insensitive matching lets response properties bind whatever casing the server uses. One
    /// static instance serves all clients.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions m_jsonOptions = new System.Text.Json.JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
    };

    private readonly string m_documentBaseUrl;
    private readonly string m_workflowRunBaseUrl;
    private readonly HttpClient m_httpClient;
    private readonly IAuthenticationSupport m_auth;
}
