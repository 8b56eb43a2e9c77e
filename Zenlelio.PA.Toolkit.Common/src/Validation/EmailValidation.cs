using System.Text.RegularExpressions;

namespace Zenlelio.PA.Toolkit.Common.Validation
{
    /// <summary>E-mail address checks.</summary>
    public static class EmailValidation
    {
        /// <summary>
        /// The addr-spec of RFC 5322 (section 3.4.1): a dot-atom or quoted local part, then a
        /// dot-atom domain or a bracketed IPv4 address.
        /// </summary>
        public static readonly Regex Rfc5322 = new Regex(
            @"^(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*" +
            @"|""(?:[\x01-\x08\x0b\x0c\x0e-\x1f\x21\x23-\x5b\x5d-\x7f]|\\[\x01-\x09\x0b\x0c\x0e-\x7f])*"")" +
            @"@(?:(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?" +
            @"|\[(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\])$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
