/*
 * Holds an object tag's identifier and name as a mutable record with value equality.
 */
namespace calnera.objectstore.features
{
    public record ObjectTagInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
