/*
 * Keeps running statistics for one numeric value slot of one feature descriptor, on top of the
 * Statistics record. Values arrive as feature instances and are read at ValueIndex. Merging is
 * allowed only between statistics for the same descriptor object and the same index. The static
 * Merge methods fold a sequence, or a sequence of per-slot arrays, into one result, starting from
 * a record copy of the first element.
 */
using calnera.objectstore.aggregation;

using calnera.ImageAbstraction;

namespace calnera.objectstore.features;

public record FeatureStatistics : Statistics
{
    public readonly IFeatureDescriptor< IFeature > Descriptor;

    public readonly int ValueIndex;

    public readonly bool IsNumericFeature;

    public FeatureStatistics(
        IFeatureDescriptor< IFeature > descriptor,
        int valueIndex
    )
    {
        Descriptor = descriptor;
        ValueIndex = valueIndex;
        // This is computed once, so AddValue can skip non-numeric slots without asking the
        // descriptor each time.
        IsNumericFeature = descriptor.IsNumeric( valueIndex );
    }

    public void AddValue( IFeature valueFeature )
    {
        // Non-numeric slots and missing instances add nothing and leave Count unchanged.
        if ( IsNumericFeature && valueFeature is not null )
        {
            double value = valueFeature.GetDoubleValue( ValueIndex );
            AddValue( value );
        }
    }


    public void MergeWith( FeatureStatistics statistics )
    {
        if ( statistics == null )
        {
            return;
        }

        // Record copies made with with share the descriptor reference, so a copy still merges with
        // its source.
        if ( !ReferenceEquals( Descriptor, statistics.Descriptor )
            || ValueIndex != statistics.ValueIndex )
        {
            throw new ArgumentException(
                "Cannot merge statistics for different features." );
        }

        base.MergeWith( statistics );
    }

    public static FeatureStatistics Merge( IEnumerable< FeatureStatistics > statistics )
    {
        using ( var enumerator = statistics.GetEnumerator() )
        {
            if ( !enumerator.MoveNext() )
            {
                throw new ArgumentException(
                    "Sequence must not be empty.",
                    nameof( statistics )
                );
            }

            // The copy keeps the caller's first element from being changed by the merges below.
            var merged = enumerator.Current with { };

            while ( enumerator.MoveNext() )
            {
                merged.MergeWith( enumerator.Current );
            }

            return merged;
        }
    }

    public static FeatureStatistics[] Merge(
        IEnumerable< FeatureStatistics[] > statistics
    )
    {
        using ( var enumerator = statistics.GetEnumerator() )
        {
            if ( !enumerator.MoveNext() )
            {
                throw new ArgumentException(
                    "Sequence must not be empty.",
                    nameof( statistics )
                );
            }

            // The first array itself becomes the result: its slots are replaced by copies, so the
            // statistics objects it held stay as they were, but the array now holds the merged
            // values.
            var merged = enumerator.Current;

            for ( int i = 0; i < merged.Length; i++ )
            {
                merged[ i ] = merged[ i ] with { };
            }

            while ( enumerator.MoveNext() )
            {
                var current = enumerator.Current;

                // Slots are matched by position, so every array must hold the same feature slots
                // in the same order.
                if ( current.Length != merged.Length )
                {
                    throw new ArgumentException(
                        "All arrays must have the same length.",
                        nameof( statistics )
                    );
                }

                for ( int i = 0; i < merged.Length; i++ )
                {
                    merged[ i ].MergeWith( current[ i ] );
                }
            }

            return merged;
        }
    }
}
