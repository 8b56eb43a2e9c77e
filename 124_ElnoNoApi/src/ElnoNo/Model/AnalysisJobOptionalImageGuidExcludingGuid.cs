using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// AnalysisJobOptionalImageGuidExcludingGuid
    /// </summary>
    [DataContract(Name = "AnalysisJobOptionalImageGuidExcludingGuid")]
    public partial class AnalysisJobOptionalImageGuidExcludingGuid
    {
    }
}
