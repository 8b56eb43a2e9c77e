/*
 * A NamedObjectCollection of Property objects that adds no members.
 */
using com.quararex.types.collections;

namespace com.quararex.types.properties.collections
{
    public class PropertyCollection : NamedObjectCollection<Property>
    {
    }
}
