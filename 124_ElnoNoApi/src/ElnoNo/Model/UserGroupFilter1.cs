using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// UserGroupFilter1
    /// </summary>
    [DataContract(Name = "UserGroupFilter1")]
    public partial class UserGroupFilter1
    {
    }
}
