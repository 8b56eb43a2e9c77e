/*
 * Enumerates value kinds for metadata entries, including an explicit Null.
 */
namespace calnera.objectstore.meshing
{
  internal enum MetadataType
  {
    String,
    Int,
    Long,
    Float,
    Bool,
    Null
  }
}
