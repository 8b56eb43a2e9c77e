using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// UserWithUserGroups
    /// </summary>
    [DataContract(Name = "UserWithUserGroups")]
    public partial class UserWithUserGroups
    {
    }
}
