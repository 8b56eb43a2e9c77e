/*
 * Generates display colors from seven base hues, each darkened by a random factor between 0.5 and
 * 1.0, with a fixed yellow for the first slot. Every call seeds a new Random with the same value,
 * so the generated sequence repeats from call to call. GetDialogColors appends ObjectColor's
 * active table after its eight generated colors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace calnera.objectstore
{
    public class ExperimentObjectColors
    {
        public static Color GetNextColor(ICollection<Color> usedColors)
        {
            var random = CreateRandom();
            int retryCount = 0;
            Color newColor;
            do
            {
                ++retryCount;
                // The count stays fixed across retries while the Random advances, so only the
                // intensity changes. After 1000 tries the last candidate is returned even if it is
                // already used, and with no used colors the yellow slot is returned at once.
                newColor = NextColor(usedColors.Count, random);
            } while (usedColors.Contains(newColor) && retryCount < 1000);
            return newColor;
        }

        public static Color[] GetDialogColors(int maxCount)
        {
            return
                Enumerable.Range(0, 8).Select(i => NextColor(i, CreateRandom()))
                .Concat(ObjectColor.GetColorTable().Select(argb => Color.FromArgb(argb)))
                .Take(maxCount).ToArray();
        }

        private static Random CreateRandom() => new Random(1604);

        private static Color NextColor(int count, Random random)
        {
            if (count == 0)
            {
                return Color.FromArgb(255, 234, 0);
            }

            Color baseColor;
            switch (count % 7)
            {
                case 0:
                    baseColor = Color.Blue;
                    break;
                case 1:
                    baseColor = Color.Red;
                    break;
                case 2:
                    baseColor = Color.Lime;
                    break;
                case 3:
                    baseColor = Color.Violet;
                    break;
                case 4:
                    baseColor = Color.Aquamarine;
                    break;
                case 5:
                    baseColor = Color.Orange;
                    break;
                default:                    
                    baseColor = Color.Magenta;
                    break;
            }

            // Example: with three used colors, 3 % 7 picks Violet, and an intensity of 0.75 turns
            // its red of 238 into 178.
            var intensity = random.NextDouble() * 0.5 + 0.5;

            int red = Math.Min((int)(baseColor.R * intensity), 255);
            int green = Math.Min((int)(baseColor.G * intensity), 255);
            int blue = Math.Min((int)(baseColor.B * intensity), 255);

            return Color.FromArgb(baseColor.A, red, green, blue);
        }
    }
}
