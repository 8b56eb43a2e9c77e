using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// Bookmark
    /// </summary>
    [DataContract(Name = "Bookmark")]
    public partial class Bookmark
    {
    }
}
