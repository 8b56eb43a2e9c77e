using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// CacheStats
    /// </summary>
    [DataContract(Name = "CacheStats")]
    public partial class CacheStats
    {
    }
}
