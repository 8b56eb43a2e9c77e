/*
 * String conversions for the definition's XML form: channel-settings modes to and from lower-case
 * names, and channel index arrays to and from space-separated integers. Both readers fall back to
 * defaults instead of throwing on unknown or malformed text.
 */
using calnera.MediaHandler;
using System.Xml;
using System;

namespace calnera.browser.importexport
{
    internal static class ApplyChannelSettingsModeConverter
    {
        public static string ToInvariantString(ApplyChannelSettingsMode value)
        {
            switch (value)
            {
                case ApplyChannelSettingsMode.Local: return "local";
                case ApplyChannelSettingsMode.Global: return "global";
            }
            // None and any unlisted value give an empty string, which reads back as None.
            return string.Empty;
        }

        public static ApplyChannelSettingsMode FromInvariantString(string value)
        {
            if (value == null)
                return ApplyChannelSettingsMode.None;

            //.. because of broken import/export defs
            //.. in previous version (23.0.0 and erlier)
            //.. we convert the value first to lower case
            //.. before mapping the string
            value = value.ToLower();
            if (value == "local")
                return ApplyChannelSettingsMode.Local;
            else if (value == "global")
                return ApplyChannelSettingsMode.Global;            
            // Any other text, the empty string included, maps to None.
            return ApplyChannelSettingsMode.None;
        }
    }

    public static class ChannelArrayConverter
    {
        public static string ToInvariantString(int[] value)
        {
            if (value == null)
                return string.Empty;
            if (value.Length == 0)
                return string.Empty;

            // XmlConvert formats the integers without depending on the culture; {0, 2, 5} becomes
            // "0 2 5".
            string text = XmlConvert.ToString(value[0]);

            for (int i = 1, end = value.Length; i < end; i++)
                text += " " + XmlConvert.ToString(value[i]);

            return text;
        }

        // Do no confuse this with XmlConvert.ToInt32Array (XmlException)
        public static int[] FromInvariantString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return new int[0];

            // Splitting on single spaces gives one entry per token. "1 x 3" gives {1, 0, 3}, and
            // "0  2" with two spaces gives {0, 0, 2}, because the empty token fails to parse.
            var items = value.Split(' ');
            var end = items.Length;
            int[] numbers = new int[end];

            for (int i = 0; i < end; i++)
            {
                try
                {
                    numbers[i] = XmlConvert.ToInt32(items[i]);
                }
                catch (Exception)
                {
                    numbers[i] = 0;
                }
            }

            return numbers;
        }
    }
}
