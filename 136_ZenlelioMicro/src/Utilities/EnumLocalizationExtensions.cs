using System.Reflection;
using System.Resources;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>The display texts of enum values.</summary>
    public static class EnumLocalizationExtensions
    {
        /// <summary>
        /// The localized text of the value under the key "GroupKey_ValueName", with the group key and resources of the
        /// enum's <see cref="LocalizedEnumAttribute"/> (the enum name and the library's resource strings when not set);
        /// the value name when the resources hold no text.
        /// </summary>
        public static string ToLocalizedString(this Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var type = value.GetType();
            var attribute = type.GetCustomAttribute<LocalizedEnumAttribute>();
            string group = string.IsNullOrEmpty(attribute?.GroupKey) ? type.Name : attribute.GroupKey;
            var manager = GetResourceManager(attribute?.ResourcesType) ?? Zenlelio.Micro.Imaging.Resources.ResourceStrings.ResourceManager;
            string name = value.ToString();
            return StringPool.GetString(group + "_" + name, name, manager);
        }

        private static ResourceManager GetResourceManager(Type resourcesType)
        {
            var property = resourcesType?.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return property?.GetValue(null) as ResourceManager;
        }
    }
}
