using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ImageOptionalDatasetGuidExcludingGuid
    /// </summary>
    [DataContract(Name = "ImageOptionalDatasetGuidExcludingGuid")]
    public partial class ImageOptionalDatasetGuidExcludingGuid
    {
    }
}
