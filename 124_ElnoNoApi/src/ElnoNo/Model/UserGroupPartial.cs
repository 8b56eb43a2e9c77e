using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// UserGroupPartial
    /// </summary>
    [DataContract(Name = "UserGroupPartial")]
    public partial class UserGroupPartial
    {
    }
}
