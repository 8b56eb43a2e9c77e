using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ImageWithRelations
    /// </summary>
    [DataContract(Name = "ImageWithRelations")]
    public partial class ImageWithRelations
    {
    }
}
