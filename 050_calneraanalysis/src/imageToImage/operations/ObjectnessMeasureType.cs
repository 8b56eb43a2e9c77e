/*
 * Three shape classes for the objectness measure; Spheres is the default value.
 */
namespace calnera.analysis.imageToImage.operations
{
    public enum ObjectnessMeasureType { Spheres, Filaments, Sheets }
}
