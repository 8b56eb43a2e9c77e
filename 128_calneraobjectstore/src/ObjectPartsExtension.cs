/*
 * True only when all bits of part are also set in parts.
 */
namespace calnera.objectstore
{
    public static class ObjectPartsExtension
    {
        public static bool HasPart(this ObjectParts parts, ObjectParts part)
        {
            return (parts & part) == part;
        }
    }

}
