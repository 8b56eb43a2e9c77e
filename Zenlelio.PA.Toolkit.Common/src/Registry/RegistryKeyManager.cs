using System;
using System.Globalization;
using Microsoft.Win32;

namespace Zenlelio.PA.Toolkit.Common.Registry
{
    /// <summary>Typed reads and writes of the values of one open registry key.</summary>
    public class RegistryKeyManager
    {
        private readonly RegistryKey _key;

        public RegistryKeyManager(RegistryKey key)
        {
            _key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public void SetValue(string name, object value)
        {
            switch (value)
            {
                case null:
                    if (_key.GetValue(name) != null) _key.DeleteValue(name, false);
                    break;
                case bool b:
                    _key.SetValue(name, b ? 1 : 0, RegistryValueKind.DWord);
                    break;
                case int i:
                    _key.SetValue(name, i, RegistryValueKind.DWord);
                    break;
                case DateTime d:
                    _key.SetValue(name, d.ToString("o", CultureInfo.InvariantCulture), RegistryValueKind.String);
                    break;
                default:
                    _key.SetValue(name, Convert.ToString(value, CultureInfo.InvariantCulture), RegistryValueKind.String);
                    break;
            }
        }

        public string GetString(string name, string defaultValue = null) => _key.GetValue(name)?.ToString() ?? defaultValue;

        public int GetInt(string name, int defaultValue)
        {
            var value = _key.GetValue(name);
            if (value == null) return defaultValue;
            return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public bool GetBool(string name, bool defaultValue)
        {
            var value = _key.GetValue(name);
            if (value == null) return defaultValue;
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (bool.TryParse(text, out var b)) return b;
            return int.TryParse(text, out var i) ? i != 0 : defaultValue;
        }

        public DateTime? GetDate(string name)
        {
            var text = GetString(name);
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) ? d : (DateTime?)null;
        }
    }
}
