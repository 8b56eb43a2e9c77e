using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zenlelio.Micro.Authentication.LorlaNia
{
    /// <summary>
    ///     Represents a Zenlelio ID User Info Response based on OAuth/OIDC response.
    /// </summary>
    public class UserInfoResponse
    {
        /// <summary>
        ///     Gets or sets the subject identifier of the user.
        /// </summary>
        /// <value>
        ///     The subject identifier of the user.
        /// </value>
        [JsonProperty("sub")]
        public string Subject { get; set; }

        /// <summary>
        ///     Gets or sets the name of the user.
        /// </summary>
        /// <value>
        ///     The name of the user.
        /// </value>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the family name of the user.
        /// </summary>
        /// <value>
        ///     The family name of the user.
        /// </value>
        [JsonProperty("family_name")]
        public string FamilyName { get; set; }

        /// <summary>
        ///     Gets or sets the given name of the user.
        /// </summary>
        /// <value>
        ///     The given name of the user.
        /// </value>
        [JsonProperty("given_name")]
        public string GivenName { get; set; }

        /// <summary>
        ///     Gets or sets the location of the user.
        /// </summary>
        /// <value>
        ///     The location of the user.
        /// </value>
        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        ///     Gets or sets the email of the user.
        /// </summary>
        /// <value>
        ///     The email of the user.
        /// </value>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        ///     Gets or sets the email verified of the user.
        /// </summary>
        /// <value>
        ///     The email verified of the user.
        /// </value>
        [JsonProperty("email_verified")]
        public bool? EmailVerified { get; set; }

        /// <summary>
        ///     Gets the additional data.
        /// </summary>
        /// <value>
        ///     The additional data.
        /// </value>
        [JsonExtensionData]
        public IDictionary<string, Newtonsoft.Json.Linq.JToken> AdditionalData { get; set; }
    }
}
