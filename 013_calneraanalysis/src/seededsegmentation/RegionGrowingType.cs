/*
 * Enumerates two region-growing modes: Watershed and membrane-based watershed.
 */
namespace calnera.analysis.seededsegmentation;

public enum RegionGrowingType
{
    Watershed,
    MembraneBasedWatershed
}
