/*
 * A value type holding an offset and a weight, where the all-zero value stands for "no
 * correction". Invert gives the matching correction for the opposite direction of a relation.
 */
using System;

namespace calnera.alignment {
    public struct AlignmentCorrection {

        public float DeltaX;

        public float DeltaY;

        public float Weight;

        public static readonly AlignmentCorrection Empty = new AlignmentCorrection(0f, 0f, 0f);

        public AlignmentCorrection(float deltaX, float deltaY, float weight) {
            DeltaX = deltaX;
            DeltaY = deltaY;
            Weight = weight;
        }

        /// <summary>
        /// Uses exact float comparison; something like (0, 0, 0.1) is not empty.
        /// </summary>
        public bool IsEmpty => (DeltaX == 0f) && (DeltaY == 0f) && (Weight == 0f);

        public override string ToString() {
            if(this.IsEmpty) {
                return "{empty}";
            }
            // Doubled braces print as literal braces around the fields.
            return String.Format("{{X={0},Y={1},Weight={2}}}", DeltaX, DeltaY, Weight);
        }

        /// <summary>
        /// Negates both deltas and keeps the weight, e.g. (5, -3, 0.7) becomes (-5, 3, 0.7).
        /// </summary>
        public AlignmentCorrection Invert() {
            AlignmentCorrection result;
            float deltaX = -DeltaX;
            float detlaY = -DeltaY;
            float weight = Weight;
            result.DeltaX = deltaX;
            result.DeltaY = detlaY;
            result.Weight = weight;
            return result;
        }
    }
}
