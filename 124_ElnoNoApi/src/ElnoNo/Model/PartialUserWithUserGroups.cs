using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// PartialUserWithUserGroups
    /// </summary>
    [DataContract(Name = "PartialUserWithUserGroups")]
    public partial class PartialUserWithUserGroups
    {
    }
}
