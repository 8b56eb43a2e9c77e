using System;
using System.Security.Cryptography;
using System.Text;

namespace calnera.browser.preferences
{
    /// <summary>
    /// Encrypts texts for the current user (data protection of the user's account), as base-64
    /// text that can be stored in preferences or credential stores.
    /// </summary>
    public static class Protection
    {
        public static string EncryptString(string value)
        {
            if (value == null)
                return null;
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>The text encrypted by <see cref="EncryptString"/>; null when it can't be read.</summary>
        public static string DecryptString(string encrypted)
        {
            if (encrypted == null)
                return null;
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return null;
            }
        }
    }
}
