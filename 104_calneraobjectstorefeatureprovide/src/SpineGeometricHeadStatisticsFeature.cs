/*
 * Holds spine head geometry statistics: the min, max, mean and SD of head length, minimum width
 * and maximum width. That makes twelve values, each tagged as a length-valued feature member with
 * a display label and an index running consecutively from 0 to 11. The record only carries values,
 * and nothing in it computes them.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;
[GenerateIndexAccessor]
public partial record SpineGeometricHeadStatisticsFeature: IFeature
{
    [LengthFeatureMember("Head Length (Min)", 0)]
    public double LengthMin { get; init; }

    [LengthFeatureMember("Head Length (Max)", 1)]
    public double LengthMax { get; init; }

    [LengthFeatureMember("Head Length (Mean)", 2)]
    public double LengthAvg { get; init; }

    [LengthFeatureMember("Head Length (SD)", 3)]
    public double LengthSD { get; init; }


    /// <summary>
    /// Both width groups repeat the Min, Max, Mean, SD order used for length. Their indices
    /// continue from 4, so each statistic's index stays unique and ordered.
    /// </summary>
    [LengthFeatureMember("Head Min Width (Min)", 4)]
    public double MinWidthMin { get; init; }

    [LengthFeatureMember("Head Min Width (Max)", 5)]
    public double MinWidthMax { get; init; }

    [LengthFeatureMember("Head Min Width (Mean)", 6)]
    public double MinWidthAvg { get; init; }

    [LengthFeatureMember("Head Min Width (SD)", 7)]
    public double MinWidthSD { get; init; }

    [LengthFeatureMember("Head Max Width (Min)", 8)]
    public double MaxWidthMin { get; init; }

    [LengthFeatureMember("Head Max Width (Max)", 9)]
    public double MaxWidthMax { get; init; }

    [LengthFeatureMember("Head Max Width (Mean)", 10)]
    public double MaxWidthAvg { get; init; }

    [LengthFeatureMember("Head Max Width (SD)", 11)]
    public double MaxWidthSD { get; init; }
}
