using calnera.objectstore.featureprovider.coloc;

namespace calnera.analysisoperations.distance
{
    /// <summary>
    /// Value positions of the distance feature, in the order DistanceFeature declares its values.
    /// </summary>
    internal enum DistanceValueIndex
    {
        MinimalDistance = DistanceFeature.ValueIndex_Distance,
        NearestNeighbourId = DistanceFeature.ValueIndex_Id,
    }

    /// <summary>
    /// Value positions of the distance statistics feature, in the order DistanceStatisticsFeature
    /// declares its values.
    /// </summary>
    internal enum StatisticsValueIndex
    {
        NumberOfNeighbours = DistanceStatisticsFeature.ValueIndex_Count,
        MinimalDistance = DistanceStatisticsFeature.ValueIndex_Min,
        MaximalDistance = DistanceStatisticsFeature.ValueIndex_Max,
        MeanDistance = DistanceStatisticsFeature.ValueIndex_Mean,
        Sum = DistanceStatisticsFeature.ValueIndex_Sum,
        Variance = DistanceStatisticsFeature.ValueIndex_Std,
    }
}
