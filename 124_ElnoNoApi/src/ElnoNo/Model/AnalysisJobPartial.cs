using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// AnalysisJobPartial
    /// </summary>
    [DataContract(Name = "AnalysisJobPartial")]
    public partial class AnalysisJobPartial
    {
    }
}
