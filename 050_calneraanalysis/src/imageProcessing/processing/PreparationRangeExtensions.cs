/*
 * Choices for how far preparation reaches: plane, time point or image set, with time point as the
 * default. The three arrays list the same ranges in the same order, so index i in names, ids and
 * option items refers to one range.
 */
using calnera.analysis.utils;

namespace calnera.analysis.imageProcessing.processing
{
    public static class PreparationRangeExtensions
    {
        public const PreparationRange DefaultOption = PreparationRange.TimePoint;

        public static readonly OptionItem<PreparationRange>[] PreparationOptions =
        {
            new OptionItem<PreparationRange> {Name = "Plane", Value = PreparationRange.Plane},
            new OptionItem<PreparationRange> {Name = "Time point", Value = PreparationRange.TimePoint},
            new OptionItem<PreparationRange> {Name = "Image set", Value = PreparationRange.ImageSet}
        };

        public static readonly object[] PreparationIds =
           { PreparationRange.Plane, PreparationRange.TimePoint, PreparationRange.ImageSet };

        public static readonly string[] PreparationNames =
            { "Plane", "Time point", "Image set" };
    }
}
