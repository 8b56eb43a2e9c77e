using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// Tileserver
    /// </summary>
    [DataContract(Name = "Tileserver")]
    public partial class Tileserver
    {
    }
}
