using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// AnalysisJob
    /// </summary>
    [DataContract(Name = "AnalysisJob")]
    public partial class AnalysisJob
    {
    }
}
