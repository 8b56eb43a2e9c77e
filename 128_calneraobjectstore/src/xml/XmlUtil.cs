/*
 * Element and attribute names shared by ObjectXmlReader and ObjectXmlWriter, so renaming one
 * changes the format on both sides, and files written with the old name would no longer be read.
 * The values are case-sensitive XML local names.
 */
namespace calnera.objectstore.xml
{
    internal class XmlUtil
    {
        // Elements
        public const string Element_Geometry = "G";
        public const string Element_GeometryList = "Geometries";
        public const string Element_Layout = "Layout";
        public const string Element_StorageObject = "StorageObject";
        public const string Element_StorageObjectList = "StorageObjects";
        public const string Element_Tag = "T";
        public const string Element_TagList = "Tags";

        // Attributes
        public const string Attr_Bounds = "bounds";
        public const string Attr_Color = "color";
        public const string Attr_Id = "id";
        public const string Attr_Name = "name";
        public const string Attr_Scope = "scope";
        public const string Attr_Type = "type";
        public const string Attr_Version = "version";
    }
}
