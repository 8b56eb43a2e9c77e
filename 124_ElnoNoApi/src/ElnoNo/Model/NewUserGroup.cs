using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// NewUserGroup
    /// </summary>
    [DataContract(Name = "NewUserGroup")]
    public partial class NewUserGroup
    {
    }
}
