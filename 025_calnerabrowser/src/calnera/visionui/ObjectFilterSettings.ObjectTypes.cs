using System;

namespace calnera.visionui
{
    public partial class ObjectFilterSettings
    {
        /// <summary>True when the filter lets objects of the type through: no type list allows every type.</summary>
        public bool HasObjectType(int objectType)
        {
            return ObjectTypes == null || Array.IndexOf(ObjectTypes, objectType) >= 0;
        }
    }
}
