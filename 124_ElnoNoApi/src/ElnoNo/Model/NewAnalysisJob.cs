using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// NewAnalysisJob
    /// </summary>
    [DataContract(Name = "NewAnalysisJob")]
    public partial class NewAnalysisJob
    {
    }
}
