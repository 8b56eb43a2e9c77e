/*
 * Shared settings vocabulary for the filters. It defines a point of three integer coordinates,
 * integer-coded enums for arithmetic, connectivity, input source, morphology, rescaling,
 * structuring elements, subtraction and texture features, and settings interfaces that add
 * connectivity and then seed points.
 */
using calnera.ImageAbstraction;
using calnera.processing.execution;

namespace calnera.processing.settings
{
    /// <summary>
    /// Point is a mutable value type, so assigning it copies all three coordinates.
    /// </summary>
    public struct Point
    {
        public int X;
        public int Y;
        public int Z;
    }

    public enum CalculationType : int
    {
        Sum=0, 
        Subtract=1, 
        Divide=2, 
        Multiply=3, 
        Average=4, 
        Minimum=5, 
        Maximum=6, 
        AbsoluteDifference=7, 
    }

    public enum ConnectivityType : int 
    {
        Face=0, 
        FullXY=1, 
        Full=2 
    }

    public interface IConnectedSegmentationSettings : IProcessingSettings
    {
        ConnectivityType Connectivity { get; set;  }
    }

    /// <summary>
    /// Implementers provide both a connectivity and an array of seed points.
    /// </summary>
    public interface ISeededSegmentationSettings : IConnectedSegmentationSettings, IProcessingSettings
    {
        Point[] Seeds { get; set; }
    }

    public enum InputType : int
    {
        Data=0, 
        Constant=1,
    }

    public enum MorphologyFilter : int
    {
        Erosion=0, 
        Dilation=1, 
        Opening=2, 
        Closing=3, 
        PreserveBright=4, 
        PreserveDark=5, 
        PreserveDarkAndBright=6, 
        BeucherGradient=7
    }

    public enum RescaleType : int 
    {
        None=0, 
        ByFactor=1, 
        Automatically=2,
    }

    public enum StructuringElement : int
    {
        Sphere=0,  
        Box=1  
    }

    public enum SubtractionType : int
    {
        PreserveBright=0, 
        PreserveDark=1, 
        PreserveBrightAndDark=2, 
        PreserveDarkAndBright=3, 
        WrapDark=4
    }

    /// <summary>
    /// The values are explicit, so the codes stay fixed if the entries are reordered.
    /// </summary>
    public enum Texture2DFeatureType : int
    {
        Spot=0, 
        Hole=1, 
        Ridge=2, 
        Valley=3, 
        Saddle=4, 
        Edge=5, 
        Bright=6, 
        Dark=7
    }
}
