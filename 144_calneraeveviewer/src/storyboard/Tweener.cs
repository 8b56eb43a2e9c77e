using System;

namespace calnera.eveviewer.storyboard
{
    /// <summary>
    /// Easing between two keyframe values: easeFunction(type, t, b, c, d) gives the value at time t
    /// of a change from b by c over the duration d.
    /// </summary>
    static class Tweener
    {
        internal enum EaseFunctionType
        {
            HOLD,
            EASE_NONE,
            EASE_IN_CUBIC,
            EASE_OUT_CUBIC,
            EASE_IN_OUT_CUBIC
        }

        /// <summary>
        /// HOLD keeps the start value until the next keyframe; a duration of zero or less (a keyframe
        /// paired with itself) is already at its end.
        /// </summary>
        public static double easeFunction(EaseFunctionType type, double t, double b, double c, double d)
        {
            if (type == EaseFunctionType.HOLD)
            {
                return b;
            }

            if (d <= 0)
            {
                return b + c;
            }

            double x = t / d;
            switch (type)
            {
                case EaseFunctionType.EASE_IN_CUBIC:
                    return c * x * x * x + b;
                case EaseFunctionType.EASE_OUT_CUBIC:
                    x -= 1;
                    return c * (x * x * x + 1) + b;
                case EaseFunctionType.EASE_IN_OUT_CUBIC:
                    x *= 2;
                    if (x < 1)
                    {
                        return c / 2 * x * x * x + b;
                    }
                    x -= 2;
                    return c / 2 * (x * x * x + 2) + b;
                default:
                    return c * x + b;
            }
        }
    }
}
