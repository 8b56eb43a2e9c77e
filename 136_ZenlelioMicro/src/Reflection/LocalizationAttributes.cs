namespace Zenlelio.Micro.Reflection
{
    /// <summary>Marks a constant or property whose display text is looked up under a localization key of the given group.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
    public sealed class LocalizationKeyConstantAttribute : Attribute
    {
        public string GroupKey { get; set; }

        public Type ResourcesType { get; set; }
    }

    /// <summary>Marks an enum whose value names are localized through the resource strings of the given group.</summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public sealed class LocalizedEnumAttribute : Attribute
    {
        public LocalizedEnumAttribute()
        {
        }

        /// <param name="resourcesType">The resource class that holds the texts.</param>
        public LocalizedEnumAttribute(Type resourcesType)
        {
            this.ResourcesType = resourcesType;
        }

        public string GroupKey { get; set; }

        public Type ResourcesType { get; set; }
    }
}
