using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// UserFilter1
    /// </summary>
    [DataContract(Name = "UserFilter1")]
    public partial class UserFilter1
    {
    }
}
