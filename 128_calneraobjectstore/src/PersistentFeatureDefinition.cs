/*
 * Record of an id plus three required strings, all settable only during initialization.
 */
namespace calnera.objectstore
{
	public record PersistentFeatureDefinition
	{
		public long Id { get; init; }
		public required string Identifier { get; init; }
		public required string FactoryId { get; init; }
		public required string Parameter { get; init; }
	}
}
