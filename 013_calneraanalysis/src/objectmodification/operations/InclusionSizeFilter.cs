/*
 * Enumerates three size-filter modes: All, Below and Above.
 */
namespace calnera.analysis.objectmodification.operations;

public enum InclusionSizeFilter
{
    All,
    Below,
    Above
}
