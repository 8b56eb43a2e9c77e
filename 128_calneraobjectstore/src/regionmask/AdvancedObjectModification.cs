namespace calnera.objectstore.regionmask;

public enum AdvancedObjectModification
{
    FillInclusions = 0,
    ExtractInclusions = 1,
    Dilation = 2,
    Erosion = 3,
    Closing = 4,
    Opening = 5,
    Skeleton = 6
}
