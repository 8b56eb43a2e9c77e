using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// VisionDownloadList
    /// </summary>
    [DataContract(Name = "VisionDownloadList")]
    public partial class VisionDownloadList
    {
    }
}
