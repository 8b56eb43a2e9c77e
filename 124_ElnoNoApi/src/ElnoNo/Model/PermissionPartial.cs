using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// PermissionPartial
    /// </summary>
    [DataContract(Name = "PermissionPartial")]
    public partial class PermissionPartial
    {
    }
}
