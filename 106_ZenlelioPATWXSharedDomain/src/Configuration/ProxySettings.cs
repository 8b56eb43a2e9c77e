/*
 * Describes a proxy configuration that serializes to JSON with its enums written as names and its
 * null connection fields left out. Full equality, backed by a matching hash code, compares all six
 * fields including the password, while EqualsWithoutPassword skips Pwd and traces each comparison.
 * GetBestMatchingProxySettings builds a fixed default, and Clone gives a field-by-field copy.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;

namespace Zenlelio.PA.TWX.Shared.Domain.Configuration
{
    public class ProxySettings : IEquatable<ProxySettings>, ICloneable
    {
        private static readonly ILogger Log = LogManager.GetLogger("ProxySettings");

        [JsonConverter(typeof(StringEnumConverter))]
        public virtual ProxyType Type { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public virtual ProxyAuthType ProxyAuth { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Host { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Port { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Uid { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Pwd { get; set; }
        
        /// <summary>
        /// Json.NET calls this by naming convention; the lifted comparison is false for null, so a
        /// null, zero or negative Port is left out of the output.
        /// </summary>
        public bool ShouldSerializePort()
        {
            return Port > 0;
        }

        public bool Equals(ProxySettings other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Type == other.Type && ProxyAuth == other.ProxyAuth && Host == other.Host && Port == other.Port && Uid == other.Uid && Pwd == other.Pwd;
        }

        /// <summary>
        /// Compares every field except Pwd, logging each field's result at trace level first so a
        /// mismatch can be found in the log.
        /// </summary>
        public bool EqualsWithoutPassword(ProxySettings other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            Log.Trace("Type: {Value}", Type == other.Type);
            Log.Trace("ProxyAuth: {Value}", ProxyAuth == other.ProxyAuth);
            Log.Trace("Host: {Value}", Host == other.Host);
            Log.Trace("Port: {Value}", Port == other.Port);
            Log.Trace("Uid: {Value}", Uid == other.Uid);
            return Type == other.Type && ProxyAuth == other.ProxyAuth && Host == other.Host && Port == other.Port && Uid == other.Uid;
        }

        /// <summary>
        /// Returns a new instance on each call, using the system proxy without authentication;
        /// Host, Port, Uid and Pwd stay null.
        /// </summary>
        public static ProxySettings GetBestMatchingProxySettings()
        {
            ProxySettings proxySettings = new ProxySettings
            {
                Type = ProxyType.SYSTEMPROXY,
                ProxyAuth = ProxyAuthType.NOAUTH
            };
            return proxySettings;
        }

        /// <summary>
        /// Requires the exact same runtime type, so a derived instance never equals a base one,
        /// even with identical fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((ProxySettings)obj);
        }

        /// <summary>
        /// Mixes the same six fields that Equals compares, so equal objects hash alike; unchecked
        /// lets the products wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ (int)ProxyAuth;
                hashCode = (hashCode * 397) ^ (Host != null ? Host.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Port.GetHashCode();
                hashCode = (hashCode * 397) ^ (Uid != null ? Uid.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Pwd != null ? Pwd.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Every instance field is an enum, a nullable int or a string, so the copy shares nothing
        /// that can be changed in place.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

}
