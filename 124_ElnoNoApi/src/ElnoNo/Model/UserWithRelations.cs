using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// UserWithRelations
    /// </summary>
    [DataContract(Name = "UserWithRelations")]
    public partial class UserWithRelations
    {
    }
}
