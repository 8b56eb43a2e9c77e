/*
 * Holds a keyframe's timepoint and a duration that defaults to 5.
 */
namespace calnera.viewer.abstraction.data
{
    public class KeyframeProperties
    {
        public int Timepoint { get; set; }

        public double Duration { get; set; } = 5;
    }
}
