/*
 * Carries one computed threshold value as an image evaluation result.
 */
namespace calnera.processing.data;

public class Threshold : ImageEvaluation
{
    public double Value;
}
