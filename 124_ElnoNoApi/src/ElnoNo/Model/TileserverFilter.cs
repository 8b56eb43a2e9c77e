using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// TileserverFilter
    /// </summary>
    [DataContract(Name = "TileserverFilter")]
    public partial class TileserverFilter
    {
    }
}
