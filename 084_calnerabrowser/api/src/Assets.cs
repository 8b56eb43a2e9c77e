using System.Collections.Generic;

namespace calnera.browser.galratra
{
    /// <summary>
    /// A file on the hub as its web page describes it (JSON of the "VisionOpen" answer).
    /// </summary>
    public class GalraTraAsset
    {
        public string Guid { get; set; }

        public string Name { get; set; }

        public string Filename { get; set; }

        public string DownloadUrl { get; set; }

        public long FileSizeBytes { get; set; }
    }

    /// <summary>An image data set, with its metadata file and its objects when there are any.</summary>
    public class GalraTraDataset : GalraTraAsset
    {
        public GalraTraAsset MetaData { get; set; }

        public GalraTraObjects Objects { get; set; }
    }

    public class GalraTraPipeline : GalraTraAsset
    {
    }

    public class GalraTraObjects : GalraTraAsset
    {
    }

    /// <summary>A finished analysis job: the data set it ran on, its pipeline and the objects it made.</summary>
    public class GalraTraAnalysisJob : GalraTraAsset
    {
        public GalraTraDataset Dataset { get; set; }

        public GalraTraPipeline Pipeline { get; set; }

        public GalraTraObjects Objects { get; set; }

        /// <summary>The scope of the image the objects belong to.</summary>
        public int ImageId { get; set; }
    }

    /// <summary>One file to download and what kind of asset it is.</summary>
    public class GalraTraDownloadInfo
    {
        public GalraTraAsset AssetInfo { get; set; }

        public AssetType AssetType { get; set; }

        public string ID => AssetInfo?.Guid;
    }

    public class ImageDownloadInfo : GalraTraDownloadInfo
    {
        public ImageDownloadInfo(GalraTraDataset dataset)
        {
            base.AssetInfo = dataset;
            AssetType = AssetType.Image;
        }

        public new GalraTraDataset AssetInfo => (GalraTraDataset)base.AssetInfo;

        /// <summary>Also fetch the objects of the data set.</summary>
        public bool DownloadObjectsRequested { get; set; }
    }

    public class PipelineDownloadInfo : GalraTraDownloadInfo
    {
        public PipelineDownloadInfo(GalraTraPipeline pipeline)
        {
            base.AssetInfo = pipeline;
            AssetType = AssetType.Pipeline;
        }

        public new GalraTraPipeline AssetInfo => (GalraTraPipeline)base.AssetInfo;
    }

    public class AnalysisRunDownloadInfo : GalraTraDownloadInfo
    {
        public AnalysisRunDownloadInfo(GalraTraAnalysisJob analysisJob)
        {
            base.AssetInfo = analysisJob;
            AssetType = AssetType.Analysis;
        }

        public new GalraTraAnalysisJob AssetInfo => (GalraTraAnalysisJob)base.AssetInfo;
    }

    /// <summary>Objects to download, and the image or analysis download they belong to.</summary>
    public class ObjectsDownloadInfo : GalraTraDownloadInfo
    {
        public ObjectsDownloadInfo(GalraTraObjects objects, GalraTraDownloadInfo parent)
        {
            base.AssetInfo = objects;
            AssetType = AssetType.Objects;
            Parent = parent;
        }

        public GalraTraDownloadInfo Parent { get; }
    }

    /// <summary>A local file to upload, what it is and where on the hub it goes.</summary>
    public class GalraTraUploadInfo
    {
        public AssetType AssetType { get; set; }

        public string FilePath { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string TileServerGUID { get; set; }

        public string DatasetGroupGUID { get; set; }

        /// <summary>Files that go with the main one (metadata, objects), by their role.</summary>
        public Dictionary<string, string> AuxillaryFiles { get; } = new Dictionary<string, string>();
    }
}
