namespace calnera.objectstoreui.featureeditors
{
    public partial class CreateFeatureRequest
    {
        /// <summary>
        /// The preset of a value type; null when it is missing or of another type, so an editor
        /// keeps its own default.
        /// </summary>
        public T? GetNullableProperty<T>(string propertyName)
            where T : struct
        {
            if (Properties != null && Properties.TryGetValue(propertyName, out object result) && result is T value)
                return value;
            return null;
        }
    }
}
