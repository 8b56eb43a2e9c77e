using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// UserGroupWithRelations
    /// </summary>
    [DataContract(Name = "UserGroupWithRelations")]
    public partial class UserGroupWithRelations
    {
    }
}
