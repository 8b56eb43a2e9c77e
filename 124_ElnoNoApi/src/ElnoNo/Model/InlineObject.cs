using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ElnoNo.Model
{
    /// <summary>
    /// InlineObject: the credentials of a login
    /// </summary>
    [DataContract(Name = "inline_object")]
    public partial class InlineObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InlineObject" /> class.
        /// </summary>
        [JsonConstructorAttribute]
        protected InlineObject() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InlineObject" /> class.
        /// </summary>
        /// <param name="username">username (required).</param>
        /// <param name="password">password (required).</param>
        public InlineObject(string username = default(string), string password = default(string))
        {
            this.Username = username ?? throw new ArgumentNullException("username is a required property for InlineObject and cannot be null");
            this.Password = password ?? throw new ArgumentNullException("password is a required property for InlineObject and cannot be null");
        }

        /// <summary>
        /// Gets or Sets Username
        /// </summary>
        [DataMember(Name = "username", IsRequired = true, EmitDefaultValue = false)]
        public string Username { get; set; }

        /// <summary>
        /// Gets or Sets Password
        /// </summary>
        [DataMember(Name = "password", IsRequired = true, EmitDefaultValue = false)]
        public string Password { get; set; }
    }
}
