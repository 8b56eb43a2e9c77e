/*
 * Settings for generating a keyframe sequence: duration, rotation kind and angle, and an optional
 * timepoint range, plus helpers that size rotation keyframes.
 */
using calnera.eveviewer.bookmarks;
using SharpDX;
using System;

namespace calnera.eveviewer.storyboard
{
    class KeyFrameSequence
    {
        public double Duration;

        public KeyFrameSequenceRotation Rotation;

        public int Angle;

        public bool HasTimeProgression;

        public int StartTimepoint;
        public int EndTimepoint;

        public bool HasRotation => Rotation != KeyFrameSequenceRotation.None;

        /// <summary>
        /// One keyframe per full 180 degrees plus one, using integer division on the absolute
        /// angle: 360 gives 3, and 90 or -90 give 1.
        /// </summary>
        static public int GetRotationKeyFrameCount(int angle)
        {
            return Math.Abs(angle) / 180 + 1;
        }

        /// <summary>
        /// Allows 0.01 seconds per rotation keyframe, so a 360-degree angle needs at least 0.03
        /// seconds.
        /// </summary>
        static public double GetMinimumRotationDuration(int angle)
        {
            int numberKeyFrames = GetRotationKeyFrameCount(angle);
            return 0.01 * numberKeyFrames;
        }

    }
}
