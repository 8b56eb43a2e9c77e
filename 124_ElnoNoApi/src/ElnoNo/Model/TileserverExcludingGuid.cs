using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// TileserverExcludingGuid
    /// </summary>
    [DataContract(Name = "TileserverExcludingGuid")]
    public partial class TileserverExcludingGuid
    {
    }
}
