/*
 * Holds one image's metadata as a record with init-only properties, each tagged with a display
 * name and an index. Three getters map an index to a value as a long, a double or a string. Each
 * getter covers a different set of indices, and any index it does not handle throws
 * ArgumentOutOfRangeException. Time values are whole-number counts. The descriptor in this
 * document fills them with DateTime or TimeSpan ticks.
 */
using calnera.objectstore.features;
using calnera.units;
using System.Globalization;

namespace calnera.objectstore.featureprovider.metadata
{
    /// <summary>
    /// The second argument of each member attribute is the index the getters switch on, so the
    /// attribute and the switch arms must be kept in step.
    /// </summary>
    [GenerateIndexAccessor]
    public record CZIImageMetadataFeature
        : IFeature
    {
        [TimeFeatureMember("Acquisition Time", 0)]
        public long AcquisitionTime { get; init; }

        [UnitlessFeatureMember("Container Category", 1, ValueDataType.String)]
        public string? ContainerCategory { get; init; }

        /// <summary>
        /// Index 2 is served by GetDoubleValue and GetStringValue. GetInt64Value throws for it.
        /// </summary>
        [UnitlessFeatureMember("Depth of Focus", 2, ValueDataType.String)]
        public double DepthOfFocus { get; init; }

        [LengthFeatureMember("Focus Position", 3)]
        public double FocusPosition { get; init; }

        [UnitlessFeatureMember("Image Name", 4, ValueDataType.String)]
        public string? ImageName { get; init; }

        /// <summary>
        /// The descriptor stores this as a one-based scene number.
        /// </summary>
        [UnitlessFeatureMember("Index Scene", 5)]
        public int IndexScene { get; init; }

        [TimeFeatureMember("Relative Time", 6)]
        public long RelativeTime { get; init; }

        [TimeFeatureMember("Relative Time 1", 7)]
        public long RelativeTime1 { get; init; }

        [TimeFeatureMember("Relative Time 2", 8)]
        public long RelativeTime2 { get; init; }

        [TimeFeatureMember("Relative Time 3", 9)]
        public long RelativeTime3 { get; init; }

        [TimeFeatureMember("Relative Time 4", 10)]
        public long RelativeTime4 { get; init; }

        [TimeFeatureMember("Save Time", 11)]
        public long SaveTime { get; init; }

        [UnitlessFeatureMember("Scene Column Index", 12)]
        public int SceneColumnIndex { get; init; }

        [UnitlessFeatureMember("Scene Container Name", 13, ValueDataType.String)]
        public string? SceneContainerName { get; init; }

        [UnitlessFeatureMember("Scene Name", 14, ValueDataType.String)]
        public string? SceneName { get; init; }

        [UnitlessFeatureMember("Scene Row Index", 15)]
        public int SceneRowIndex { get; init; }

        [LengthFeatureMember("Stage Position X", 16)]
        public double StagePositionX { get; init; }

        [LengthFeatureMember("Stage Position X (Image Center)", 17)]
        public double StagePositionXImageCenter { get; init; }

        [LengthFeatureMember("Stage Position Y", 18)]
        public double StagePositionY { get; init; }

        [LengthFeatureMember("Stage Position Y (Image Center)", 19)]
        public double StagePositionYImageCenter { get; init; }

        /// <summary>
        /// Handles only the time and integer indices, and the int properties widen to long. Indices
        /// 1 to 4, 13, 14 and 16 to 19 throw. For example, GetInt64Value(3) throws even though
        /// FocusPosition is numeric. No arm returns null, despite the nullable return type.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            return index switch
            {
                0 => AcquisitionTime,
                5 => IndexScene,
                6 => RelativeTime,
                7 => RelativeTime1,
                8 => RelativeTime2,
                9 => RelativeTime3,
                10 => RelativeTime4,
                11 => SaveTime,
                12 => SceneColumnIndex,
                15 => SceneRowIndex,
                _ => throw new System.ArgumentOutOfRangeException(nameof(index)),
            };
        }

        /// <summary>
        /// Handles every numeric index and throws for the text-only indices 1, 4, 13 and 14. A long
        /// of 2^53 or more comes back rounded. For example, a present-day DateTime tick count near
        /// 6.4e17 lands on a multiple of 128.
        /// </summary>
        public double GetDoubleValue(int index)
        {
            return index switch
            {
                0 => AcquisitionTime,
                2 => DepthOfFocus,
                3 => FocusPosition,
                5 => IndexScene,
                6 => RelativeTime,
                7 => RelativeTime1,
                8 => RelativeTime2,
                9 => RelativeTime3,
                10 => RelativeTime4,
                11 => SaveTime,
                12 => SceneColumnIndex,
                15 => SceneRowIndex,
                16 => StagePositionX,
                17 => StagePositionXImageCenter,
                18 => StagePositionY,
                19 => StagePositionYImageCenter,
                _ => throw new System.ArgumentOutOfRangeException(nameof(index)),
            };
        }

        public string? GetStringValue(int index)
        {
            // The invariant culture keeps numeric text independent of the thread culture, so 1.5
            // always gives "1.5". This getter covers all twenty indices, and the string properties
            // are returned as they are, null included.
            var culture = CultureInfo.InvariantCulture;
            return index switch
            {
                0 => AcquisitionTime.ToString(culture),
                1 => ContainerCategory,
                2 => DepthOfFocus.ToString(culture),
                3 => FocusPosition.ToString(culture),
                4 => ImageName,
                5 => IndexScene.ToString(culture),
                6 => RelativeTime.ToString(culture),
                7 => RelativeTime1.ToString(culture),
                8 => RelativeTime2.ToString(culture),
                9 => RelativeTime3.ToString(culture),
                10 => RelativeTime4.ToString(culture),
                11 => SaveTime.ToString(culture),
                12 => SceneColumnIndex.ToString(culture),
                13 => SceneContainerName,
                14 => SceneName,
                15 => SceneRowIndex.ToString(culture),
                16 => StagePositionX.ToString(culture),
                17 => StagePositionXImageCenter.ToString(culture),
                18 => StagePositionY.ToString(culture),
                19 => StagePositionYImageCenter.ToString(culture),
                _ => throw new System.ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }
}
