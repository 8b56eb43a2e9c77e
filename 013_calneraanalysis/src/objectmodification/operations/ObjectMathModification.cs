/*
 * Enumerates three set-style operations on objects: Subtract, Intersect, Merge.
 */
namespace calnera.analysis.objectmodification.operations;

public enum ObjectMathModification
{
    Subtract,
    Intersect,
    Merge
};
