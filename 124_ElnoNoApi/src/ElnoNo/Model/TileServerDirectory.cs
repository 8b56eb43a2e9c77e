using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// TileServerDirectory
    /// </summary>
    [DataContract(Name = "TileServerDirectory")]
    public partial class TileServerDirectory
    {
    }
}
