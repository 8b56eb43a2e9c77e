namespace calnera.browser
{
    public partial class UserDataStore
    {
        /// <summary>The value stored under the key, whatever its type; false (and null) for none.</summary>
        public bool GetData(string key, out object value)
        {
            return GetData<object>(key, out value);
        }
    }
}
