using System;

namespace Zenlelio.PA.TWX.Shared.Domain.Configuration
{
    /// <summary>
    /// Records one consent decision, who gave it and when.
    /// </summary>
    public class LegalPermission
    {
        /// <summary>
        /// LegalPermission
        /// </summary>
        /// <param name="name">A short unique name for the permission</param>
        /// <param name="value">Whether the user has given permission or not</param>
        /// <param name="timestamp">Timestamp of the permission</param>
        /// <param name="username">Name of the user that gave the permission</param>
        public LegalPermission(string name, bool value, DateTime timestamp, string username)
        {
            this.Name = name;
            this.Value = value;
            this.Timestamp = timestamp;
            this.Username = username;
        }
        /// <summary>
        /// Properties stay settable, so a deserializer can overwrite what the constructor set.
        /// </summary>
        public string Name { get; set; }
        public bool Value { get; set; }
        public DateTime Timestamp { get; set; }
        public string Username { get; set; }
    }
}
