namespace calnera.objectstore.regionmask;

public enum AdvancedObjectModification
{
    FillInclusions = 0,
    ExtractInclusions = 1,
    Dilation = 2,
    Erosion = 3,
    Closing = 4,
    Opening = 5,
    Skeleton = 6,
    // The names of the Advanced Object Modification dialog's choices.
    DilateObjects = Dilation, ErodeObjects = Erosion, CloseObjects = Closing, OpenObjects = Opening, ExtractSkeleton = Skeleton
}
