namespace calnera.visionui
{
    public partial class ObjectFilterSettings
    {
        /// <summary>
        /// Whether both settings filter by the same tags in the same way (all or any of them);
        /// two missing settings count as the same, one missing as different.
        /// </summary>
        public static bool SameTagSettings(ObjectFilterSettings a, ObjectFilterSettings b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            return a.AllTags == b.AllTags && ObjectViewSettings.IsEqual(a.Tags, b.Tags);
        }
    }
}
