/*
 * Builds a per-object feature giving the position of a neuron's first trace root, both in pixel
 * coordinates and scaled by the image's pixel size into micrometre lengths. The descriptor loads
 * the skeleton trace for an object, augments it, reads the first root's position and fills the
 * record. The record then serves its six values by index through the accessor methods, whose
 * switch arms must stay numbered like the indices in the member attributes.
 */
using calnera.ImageAbstraction.Traces;
using calnera.objectstore.features;
using calnera.objectstore.trace;
using calnera.units;
using System;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Indices 0 to 2 hold the scaled lengths and 3 to 5 the raw pixel positions, and each accessor
    /// below uses the same numbering.
    /// </summary>
    [GenerateIndexAccessor]
    public record NeuronCenterFeature : IFeature
    {

        [LengthFeatureMember( "X", 0 )]
        required public double LengthX { get; init; }

        [LengthFeatureMember( "Y", 1 )]
        required public double LengthY { get; init; }

        [LengthFeatureMember( "Z", 2 )]
        required public double LengthZ { get; init; }

        [UnitlessFeatureMember( "X (px)", 3, valueDataType: ValueDataType.Double )]
        required public double PixelX { get; init; }

        [UnitlessFeatureMember( "Y (px)", 4, valueDataType: ValueDataType.Double )]
        required public double PixelY { get; init; }

        [UnitlessFeatureMember( "Z (px)", 5, valueDataType: ValueDataType.Double )]
        required public double PixelZ { get; init; }

        /// <summary>
        /// All six members are doubles, so no index has an integer value and every call throws.
        /// </summary>
        public long? GetInt64Value( int index )
        {
            throw new ArgumentOutOfRangeException( nameof( index ) );
        }

        public double GetDoubleValue( int index )
        {
            return index switch {
                0 => LengthX,
                1 => LengthY,
                2 => LengthZ,
                
                3 => PixelX,
                4 => PixelY,
                5 => PixelZ,

                _ => throw new ArgumentOutOfRangeException( nameof( index ) )
            };
        }

        public string GetStringValue( int index )
        {

            // Invariant culture keeps the decimal separator a dot whatever the machine's locale,
            // so 1.5 is never written as 1,5.
            return index switch {
                0 => LengthX.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                1 => LengthY.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                2 => LengthZ.ToString( System.Globalization.CultureInfo.InvariantCulture ),

                3 => PixelX.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                4 => PixelY.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                5 => PixelZ.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                _ => throw new ArgumentOutOfRangeException( nameof( index ) )
            };
        }
    }
    public class NeuronCenterFeatureDescriptor : FeatureDescriptor<NeuronCenterFeature>
    {
        public const string ID = "calnera.analysis.features.neuron.center";


        public NeuronCenterFeatureDescriptor() : base( ID, "Center of Neuron" )
        {
        }
        public override string Group => "Traces";

        public override NeuronCenterFeature? CreateInstance( IFeatureContext context, long objectId, CancellationToken monitor )
        {
            // An object with no skeleton trace gets no feature.
            var layout = TraceLayoutFeatureLoader.LoadTrace( context, objectId, TraceType.Skeleton );
            if ( layout is null )
                return default;

            var pixelSize = context.GetPixelSize( layout.TraceObject );
            var augmentedTrace = AugmentedTrace.AugmentTrace( layout.Trace );
            // Only the first root is read, so in a trace with several roots the others do not
            // affect the result.
            var pos = augmentedTrace.Roots[ 0 ].Position;

            // Each length is the pixel position times the pixel size on that axis: a root at X 120
            // with a pixel size X of 0.5 passes 60 to Length.Micrometers, while PixelX keeps 120.
            return new NeuronCenterFeature() {
                LengthX = Length.Micrometers(pos.X * pixelSize.X ).Value,
                LengthY = Length.Micrometers( pos.Y * pixelSize.Y ).Value,
                LengthZ = Length.Micrometers( pos.Z * pixelSize.Z ).Value,

                PixelX = pos.X,
                PixelY = pos.Y,
                PixelZ = pos.Z
            };
        }


        public override ObjectParts GetRequiredParts()
        {
            // Unlike the components descriptor, this one requests the base level label part.
            return ObjectParts.BaseLevelLabel;
        }

        public override bool IsObjectSupported( byte objectTypeID )
        {
            // Only a single object type ID is accepted, and every other ID is rejected.
            if ( objectTypeID == 50 )
                return true;

            return false;
        }
    }
}
