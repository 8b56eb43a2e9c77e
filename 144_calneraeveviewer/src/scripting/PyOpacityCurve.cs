using calnera.browser.opacity;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;

namespace calnera.eveviewer.scripting
{
	/// <summary>
	/// Python counterpart for an opacity curve, used by calnera_4d.Viewer.
	/// </summary>
	[TeltaTec.Scripting.ScriptingType("calnera_4d.OpacityCurve")]
    [TeltaTec.Scripting.ScriptingDoc("Represents an opacity curve for the 4d viewer.")]
	public class PyOpacityCurve
    {
		/// <summary>
		/// Name for the standard volumetric preset
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Name for the standard volumetric preset")]
		public static readonly String PRESET_VOLUMETRIC = "Volumetric";
		/// <summary>
		/// Name for the standard maximum intensity preset
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Name for the standard maximum intensity preset")]
		public static readonly String PRESET_MAX_INTENSITY = "Maximum Intensity";
		/// <summary>
		/// Name for the standard transparency preset
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Name for the standard transparency preset")]
		public static readonly String PRESET_TRANSPARENCY = "Transparency";
		/// <summary>
		/// Name for the standard maximum preset
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Name for the standard maximum preset")]
		public static readonly String PRESET_MAXIMUM = "Maximum";


        /// <summary>
        /// Color transfer function is applied to intensity values
        /// </summary>
        [TeltaTec.Scripting.ScriptingDoc("Color transfer function is applied to intensity values")]
        public static readonly int MAPPING_INTENSITY = 0;
		/// <summary>
		/// Color transfer function is applied to the X axis
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Color transfer function is applied to the X axis")]
		public static readonly int MAPPING_AXIS_X = 1;
		/// <summary>
		/// Color transfer function is applied to the Y axis
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Color transfer function is applied to the Y axis")]
		public static readonly int MAPPING_AXIS_Y = 2;
		/// <summary>
		/// Color transfer function is applied to the Z axis
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Color transfer function is applied to the Z axis")]
		public static readonly int MAPPING_AXIS_Z = 3;


		/// <summary>
		/// The wrapped curve. set_sample_points replaces it with a new object, so a reference taken
		/// earlier from Curve stops tracking this wrapper.
		/// </summary>
		private OpacityCurve curve;


		/// <summary>
		/// Python constructor
		/// </summary>
		public PyOpacityCurve()
        {
			// The default curve is built from 0d, using the OpacityCurve constructor that takes a
			// single double.
			curve = new OpacityCurve(0d);
		}

		/// <summary>
		/// Python constructor
		/// </summary>
		/// <param name="curve">The opacity curve encapsulated by this object</param>
		public PyOpacityCurve(OpacityCurve curve)
        {
			// The given curve is kept by reference, so invert and mapping changes apply directly
			// to the caller's object.
			this.curve = curve;
		}


        /// <summary>
        /// Returns this opacity curve's sample points.
        /// </summary>
        /// <returns>An array containing this opacity curve's sample points.</returns>
        [TeltaTec.Scripting.ScriptingDoc("Returns this opacity curve's sample points.\r\n\r\n:return: An array containing this opacity curve's sample points.")]
        public PointF[] get_sample_points()
		{
			// Each point is Location on X and Value on Y, narrowed from double to float.
			var pointList = new List<PointF>();
			foreach (var sample in curve.Samples)
				pointList.Add(new PointF((float)sample.Location, (float)sample.Value));
			return pointList.ToArray();
		}

        /// <summary>
        /// Sets this opacity curve's sample points.
        /// </summary>
        /// <param name="sample_points">An array containing this opacity curve's new sample points.</param>
        [TeltaTec.Scripting.ScriptingDoc("Sets this opacity curve's sample points.\r\n\r\n:param sample_points: An array containing this opacity curve's new sample points.")]
        public void set_sample_points(PointF[] sample_points)
		{
			// Points are taken in the given order; sorting or removing duplicates is left to
			// OpacityCurve.
			var sampleList = new List<OpacityCurve.Sample>();
			foreach (var point in sample_points)
				sampleList.Add(new OpacityCurve.Sample(point.X, point.Y));

			// A new curve is built instead of editing samples in place. Only InvertCtf and
			// CtfMapping are copied over, so other state of the old curve is dropped.
			OpacityCurve new_curve = new OpacityCurve(sampleList.ToArray());
			new_curve.InvertCtf = curve.InvertCtf;
			new_curve.CtfMapping = curve.CtfMapping;
			curve = new_curve;
		}


        /// <summary>
        /// Gets or sets whether this opacity curve is inverted.
        /// </summary>
        /// <returns>True if this opacity curve is inverted, False otherwise</returns>
        public bool invert
        {
            // This affects the color transfer function, not the sample points.
            [TeltaTec.Scripting.ScriptingDoc("Returns whether this opacity curve is inverted.\r\n\r\n:return: True if this opacity curve is inverted, False otherwise")]
            get { return curve.InvertCtf; }
            [TeltaTec.Scripting.ScriptingDoc("Sets whether this opacity curve is inverted.\r\n\r\n:param value: True if this opacity curve is inverted, False otherwise")]
            set { curve.InvertCtf = value; }
        }

        /// <summary>
        /// Gets or sets this opacity curve's current mapping mode.
        /// </summary>
        /// <returns>This opacity curve's current mapping mode. See statics in this class for further information</returns>
        public int mapping {
			[TeltaTec.Scripting.ScriptingDoc("Returns this opacity curve's current mapping mode.\r\n\r\n:return: This opacity curve's current mapping mode. See statics in this class for further information")]
			get { return (int)curve.CtfMapping; }
			// The cast is unchecked; the values 0 to 3 match the MAPPING_ constants.
			[TeltaTec.Scripting.ScriptingDoc("Sets this opacity curve's current mapping mode.\r\n\r\n:param value: This opacity curve's current mapping mode. See statics in this class for further information")]
			set { curve.CtfMapping = (CtfMapping)value; }
		}


		/// <summary>
		/// The OpacityCurve encapsulated by this object
		/// </summary>
		public OpacityCurve Curve { [TeltaTec.Scripting.ScriptingIgnore] get { return curve; } }


		/// <summary>
		/// Equality is handed to the wrapped curves, so two wrappers of equal curves compare equal.
		/// GetHashCode is not overridden here.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			var opacityCurve = obj as PyOpacityCurve;
			return (opacityCurve != null && this.curve.Equals(opacityCurve.curve));
		}
	}
}
