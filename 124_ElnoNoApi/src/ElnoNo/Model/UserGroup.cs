using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// UserGroup
    /// </summary>
    [DataContract(Name = "UserGroup")]
    public partial class UserGroup
    {
    }
}
