using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// AnalysisJobWithRelations
    /// </summary>
    [DataContract(Name = "AnalysisJobWithRelations")]
    public partial class AnalysisJobWithRelations
    {
    }
}
