namespace calnera.visionui
{
    public partial class ObjectFilterSettings
    {
        /// <summary>Whether objects of the type pass the filter: a filter naming no types lets every type pass.</summary>
        public bool HasObjectType(int objectType)
        {
            return ObjectTypes == null || System.Array.IndexOf(ObjectTypes, objectType) >= 0;
        }
    }
}
