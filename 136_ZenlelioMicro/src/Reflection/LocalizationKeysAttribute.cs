namespace Zenlelio.Micro.Reflection
{
    /// <summary>Lists the localization keys, within a group, whose texts a class uses.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = true)]
    public sealed class LocalizationKeysAttribute : Attribute
    {
        public LocalizationKeysAttribute(string[] keys)
        {
            this.Keys = keys ?? new string[0];
        }

        public string[] Keys { get; }

        public string GroupKey { get; set; }
    }
}
