using System;
using System.ComponentModel;
using System.Reflection;

namespace Zenlelio.PA.Toolkit.Common.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>The text of the [Description] on an enum field, else the field name.</summary>
        public static string GetDescriptionValue(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }
}
