/*
 * Wraps a ColorGradient for scripts, either a new empty one or an existing instance shared by
 * reference, such as a gradient taken from channel settings or the registry. set_control_points
 * rebuilds the control point array from parallel position and colour arrays and pads both ends so
 * the gradient spans 0.0 to 1.0. Equality and hashing defer to the wrapped ColorGradient, so two
 * wrappers over equal gradients compare equal.
 */
using System.Collections.Generic;
using System.Drawing;
using calnera.ImageAbstraction;
using TeltaTec.Scripting;

namespace calnera.browser.PythonColourManipulation
{
    /// <summary>
    /// This class represents a color gradient in calnera Pro, specified by arbitrary control points.
    /// </summary>
    [ScriptingType("calnera_color.ColorGradient")]
    [ScriptingDoc("This class represents a color gradient in calnera Pro, specified by arbitrary control points.")]
    class PyColorGradient
    {
        [ScriptingDoc(@"Creates a new instance with 0 control points. Add new control points via set_control_points.")]
        public PyColorGradient()
        {
            Gradient = new ColorGradient();
        }

        [ScriptingIgnore]
        public PyColorGradient(ColorGradient gradient)
        {
            // Stores the given instance itself, so changes made through SetControlPoints are seen
            // by every holder of that object.
            Gradient = gradient;
        }
        
        [ScriptingName("set_control_points")]
        [ScriptingDoc(@"Sets the control points for the gradient. Note that both lists need to have the same length.

:param positions: A list of float values between 0.0 and 1.0, corresponding to the control points' position on the gradient.
:param rgb: A list of integers, each corresponding to the control point's color (e.g. 0xff0000 or 16711680 for red). Please provide each color value as a 32-bit ARGB color (cast to the 32-bit signed integer range for non-zero alpha values).")]
        public void SetControlPoints(float[] positions, int[] rgb)
        {
            if (positions.Length != rgb.Length)
            {
                throw new System.ArgumentException("The positions and rgb arrays must be of the same length.");
            }
            var points = new List<GradientPoint>();
            for (int i = 0; i < positions.Length; i++)
            {
                // Color.FromArgb(int) takes alpha from the top byte, so 0xff0000 gives red with
                // alpha 0.
                points.Add(new GradientPoint(Color.FromArgb(rgb[i]), positions[i]));
            }

            // make sure the first and last indices are set
            if (points[positions.Length - 1].Position != 1.0f)
            {
                // Appends a copy of the last colour at 1.0. The last point is checked before the
                // first so that index positions.Length - 1 still points at it before the insert
                // below shifts every index. Empty arrays pass the length check but fail at index
                // -1.
                points.Add(new GradientPoint(Color.FromArgb(rgb[rgb.Length - 1]), 1.0f));
            }
            if (points[0].Position != 0.0f)
            {
                // Example: positions [0.2, 0.7] become [0.0, 0.2, 0.7, 1.0], with the end colours
                // repeated. Positions are neither sorted nor range-checked.
                points.Insert(0, new GradientPoint(Color.FromArgb(rgb[0]), 0.0f));
            }

            Gradient.ControlPoints = points.ToArray();
        }

        [ScriptingIgnore]
        public override bool Equals(object obj)
        {
            var rhs = obj as PyColorGradient;
            if (rhs == null)
                return false;

            return Gradient.Equals(rhs.Gradient);
        }

        [ScriptingIgnore]
        public override int GetHashCode()
        {
            return Gradient.GetHashCode();
        }

        /// <summary>
        /// The getter is hidden from scripts and the setter is private, so only the constructors
        /// assign it.
        /// </summary>
        public ColorGradient Gradient { [ScriptingIgnore] get; private set; }
    }
}
