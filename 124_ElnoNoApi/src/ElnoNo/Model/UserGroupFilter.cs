using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// UserGroupFilter
    /// </summary>
    [DataContract(Name = "UserGroupFilter")]
    public partial class UserGroupFilter
    {
    }
}
