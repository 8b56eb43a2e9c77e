/*
 * Enumerates two seeding modes: nucleus-based and membrane-based seeding.
 */
namespace calnera.analysis.seededsegmentation;

public enum SeedingType
{
    NucleusBased,
    MembraneBased
}
