namespace calnera.objectstore.features;

/// <summary>
/// Attribute used to mark a type for generation of fields for index access.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class GenerateIndexAccessorAttribute : Attribute
{
}
