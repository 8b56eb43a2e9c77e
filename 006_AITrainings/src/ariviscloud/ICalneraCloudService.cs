/*
 * Declares the cloud operations the trainings code uses: checking whether uploaded files are
 * processed, creating and paging datasets, registering image and annotation files to obtain SAS
 * tokens, uploading a local file to a SAS URL with progress and cancellation, and starting a
 * training run.
 */
namespace AITrainings.ariviscloud;

internal interface ICalneraCloudService
{
    Task<bool> AreFilesProcessedAsync(Guid[] fileIds, CancellationToken token = default);

    Task<DatasetResponse> CreateDatasetAsync(CreateDatasetRequest request);

    Task<PagedDatasetResponse> GetAllDatasetsAsync(int pageNumber = 1, int pageSize = 10, string sort = "name", string search = "");

    Task<SasTokenResponse> AddFileToDatasetAsync(CreateDatasetFileRequest request);

    Task<SasTokenResponse> AddAnnotationFileToDatasetAsync(CreateDatasetAnnotationFileRequest request);

    Task<bool> UploadFileToAzureBlobAsync(string sasUrl, string localFilePath, IProgress<long>? progress = null, CancellationToken cancellation = default);

    Task<StartMlTrainingResponse> StartMlTrainingAsync(StartMlTrainingRequest request);
}
