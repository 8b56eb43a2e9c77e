using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// AnalysisJobFilter
    /// </summary>
    [DataContract(Name = "AnalysisJobFilter")]
    public partial class AnalysisJobFilter
    {
    }
}
