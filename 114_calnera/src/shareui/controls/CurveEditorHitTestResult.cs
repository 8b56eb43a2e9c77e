/*
 * Records what one hit test at a canvas position found: an anchor point, the curve path, or a
 * range marker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using calnera.ImageAbstraction;

namespace calnera.shareui.controls
{
    public class CurveEditorHitTestResult
    {
        /// <summary>
        /// Stays null when no anchor point is hit, and PointIndex then stays 0.
        /// </summary>
        public EllipseGeometry Point { get; set; } = null!;
        public int PointIndex { get; set; }
        public bool NearPath { get; set; }
        public bool RangeMin { get; set; }
        public bool RangeMax { get; set; }
        public bool BetweenMinMax { get; set; }
    }
}
