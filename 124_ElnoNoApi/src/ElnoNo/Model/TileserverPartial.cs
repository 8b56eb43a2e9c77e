using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// TileserverPartial
    /// </summary>
    [DataContract(Name = "TileserverPartial")]
    public partial class TileserverPartial
    {
    }
}
