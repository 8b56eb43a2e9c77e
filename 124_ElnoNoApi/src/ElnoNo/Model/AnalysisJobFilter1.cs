using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// AnalysisJobFilter1
    /// </summary>
    [DataContract(Name = "AnalysisJobFilter1")]
    public partial class AnalysisJobFilter1
    {
    }
}
