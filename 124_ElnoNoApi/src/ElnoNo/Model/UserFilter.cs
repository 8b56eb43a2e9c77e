using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// UserFilter
    /// </summary>
    [DataContract(Name = "UserFilter")]
    public partial class UserFilter
    {
    }
}
