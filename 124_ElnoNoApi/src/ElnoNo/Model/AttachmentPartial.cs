using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// AttachmentPartial
    /// </summary>
    [DataContract(Name = "AttachmentPartial")]
    public partial class AttachmentPartial
    {
    }
}
