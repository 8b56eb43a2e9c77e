using System;
using System.Globalization;
using System.Xml.Linq;

namespace Zenlelio.Micro
{
    /// <summary>Converts loosely typed values (numbers, invariant or local texts) into numbers and texts.</summary>
    public static class ObjectToConverters
    {
        /// <summary>The value as a double; a text is read with the invariant culture (or the current one when that fails and <paramref name="tryCurrentCulture"/> is set); NaN when it is no number.</summary>
        public static double ObjectToDouble(object value, bool tryCurrentCulture)
        {
            switch (value)
            {
                case null:
                    return double.NaN;
                case double d:
                    return d;
                case IConvertible _ when !(value is string):
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }

            string text = value.ToString();
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                return result;
            }

            if (tryCurrentCulture && double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
            {
                return result;
            }

            return double.NaN;
        }

        /// <summary>The value as an int; 0 when it is no number.</summary>
        public static int ObjectToInt(object value)
        {
            switch (value)
            {
                case null:
                    return 0;
                case int i:
                    return i;
                case IConvertible _ when !(value is string):
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }

            return int.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : 0;
        }

        /// <summary>The value as a text with the invariant culture; empty for null.</summary>
        /// <summary>A byte count as text in the unit that fits it, such as "512 Bytes", "1.5 KB" or "3.25 MB".</summary>
        public static string ObjectToBytesString(object value)
        {
            double bytes = ObjectToDouble(value, true);
            string[] units = { "Bytes", "KB", "MB", "GB", "TB" };
            int unit = 0;
            while (Math.Abs(bytes) >= 1024 && unit < units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }

            return unit == 0
                ? bytes.ToString("0", System.Globalization.CultureInfo.CurrentCulture) + " " + units[unit]
                : bytes.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) + " " + units[unit];
        }

        public static string ObjectToString(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace Zenlelio.Micro.Utilities
{
    /// <summary>Formats XML text for display.</summary>
    public static class XmlDomHelper
    {
        /// <summary>The XML text indented; text that is no XML is returned as it is.</summary>
        public static string GetFormattedXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }

            try
            {
                return XElement.Parse(xml).ToString(SaveOptions.None);
            }
            catch (System.Xml.XmlException)
            {
                return xml;
            }
        }
    }
}
