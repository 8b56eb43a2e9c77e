namespace Zenlelio.Micro
{
    /// <summary>Text reads of <see cref="IXStorage"/> where the default is given as null.</summary>
    public static class XStorageStringExtensions
    {
        /// <summary>The text of the child element of the given name, or the default.</summary>
        public static string GetElementValue(this IXStorage storage, string name, string defaultValue)
        {
            return storage.GetElementValue<string>(name, defaultValue);
        }
    }
}
