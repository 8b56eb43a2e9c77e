using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// NewBookmarkInImage
    /// </summary>
    [DataContract(Name = "NewBookmarkInImage")]
    public partial class NewBookmarkInImage
    {
    }
}
