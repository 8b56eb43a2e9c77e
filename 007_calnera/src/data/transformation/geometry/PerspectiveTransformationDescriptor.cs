/*
 * Describes the perspective projection to the transformation framework: its identity, its four
 * double parameters, and factories for its configuration control, interactive tool and
 * transformation. The parameters are a front and a back zoom factor and a projection centre, held
 * at the indices named by the public constants. The tool's getValue/setValue calls and
 * createTransformation read the array by those indices. When the data range changes, the existing
 * array is kept and only the centre is rescaled into the new bounds; the zoom factors keep their
 * values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using calnera.browser;
using calnera.data.transformation.control.interaction;
using calnera.objectstore.math;

namespace calnera.data.transformation.geometry
{
    internal class PerspectiveTransformationDescriptor : DataTransformationDescriptor
    {
        /// <summary>
        /// Positions in the array built by createProperties; the entries there must stay in this
        /// order.
        /// </summary>
        public const int FRONTPLANE = 0;
        public const int BACKPLANE = 1;
        public const int CENTERX = 2;
        public const int CENTERY = 3;

        public PerspectiveTransformationDescriptor()
        {
            this.Id = "calnera.data.transformation.geometry.PerspectiveProjection";
            this.Name = "Perspective Projection";
            this.Description = "Allows a perspective projection of the data along the z-axis interpolating the scaling factor from the nearest to furthest plane.";

            this.Category = DataTransformationDescriptor.CATEGORY_ADVANCED_GEOMETRY;
            this.HelpId = 3010;
        }

        public override string GetSuffix()
        {
            return "projected";
        }

        #region --- UI properties handling ---

        /// <summary>
        /// Only a range change requires the properties to be recomputed, because the default centre
        /// is derived from the range bounds.
        /// </summary>
        public override bool arePropertiesDependingOn(PropertyDependency dependency)
        {
            return dependency == PropertyDependency.Range;
        }

        public override Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange,
                                                    Property[] oldProperties, PropertyDependencySet changedDependencies)
        {
            // When a previous range and properties exist, the same array is reused and only its
            // centre is remapped; otherwise fresh defaults are built.
            if (range != null && oldRange != null && oldProperties != null)
            {
                updateProperties(range, oldRange, oldProperties);
                return oldProperties;
            }

            // The default centre is the middle of the range bounds, e.g. Left 10, Right 31, Top 0,
            // Bottom 20 give (20.5, 10); dividing by 2.0 keeps the half pixel. Without a range the
            // centre stays at Point2D.Zero.
            Point2D center = Point2D.Zero;
            if (range != null)
            {
                Rectangle rect = range.Bounds;
                center.X = (rect.Left + rect.Right) / 2.0;
                center.Y = (rect.Top + rect.Bottom) / 2.0;
            }

            // A zoom of 1.0 on both planes leaves the data unscaled.
            Property[] properties = new Property[]
            {
                new DoubleProperty(0, "Front plane", 1.0),
                new DoubleProperty(0, "Back plane", 1.0),
                new DoubleProperty(0, "X", center.X),
                new DoubleProperty(0, "Y", center.Y),
            };

            properties[0].Category = "Zoom";
            properties[0].Description = "Define the zoom of the first plane.";

            properties[1].Category = "Zoom";
            properties[1].Description = "Define the zoom of the last plane.";

            properties[2].Category = "Center";
            properties[2].Description = "Define the x coordinate of the center of the projection.";

            properties[3].Category = "Center";
            properties[3].Description = "Define the y coordinate of the center of the projection.";

            return properties;
        }

        /// <summary>
        /// Keeps the centre at the same relative position: it becomes a fraction of the old bounds
        /// and is then scaled into the new ones. Example: old Left 0, Width 100, centre X 25 and
        /// new Left 200, Width 50 give 50 * 25 / 100 + 200 = 212.5.
        /// </summary>
        private void updateProperties(DataTransformationRange range, DataTransformationRange oldRange, Property[] oldProperties)
        {
            DoubleProperty xCenterProperty = (DoubleProperty)oldProperties[CENTERX];
            DoubleProperty yCenterProperty = (DoubleProperty)oldProperties[CENTERY];

            double xCenter = xCenterProperty.DoubleValue;
            double yCenter = yCenterProperty.DoubleValue;

            xCenter = ((double)range.Bounds.Width) * (xCenter - oldRange.Bounds.Left) / oldRange.Bounds.Width + range.Bounds.Left;
            yCenter = ((double)range.Bounds.Height) * (yCenter - oldRange.Bounds.Top) / oldRange.Bounds.Height + range.Bounds.Top;

            xCenterProperty.DoubleValue = xCenter;
            yCenterProperty.DoubleValue = yCenter;
        }

        /// <summary>
        /// Writes the same defaults as createProperties into the given array in place, so existing
        /// references to the properties see the reset values.
        /// </summary>
        public override void resetProperties(DataTransformationRange range, Property[] properties)
        {
            Point2D center = Point2D.Zero;
            if (range != null)
            {
                Rectangle rect = range.Bounds;
                center.X = (rect.Left + rect.Right) / 2.0;
                center.Y = (rect.Top + rect.Bottom) / 2.0;
            }

            ((DoubleProperty)properties[0]).DoubleValue = 1.0;
            ((DoubleProperty)properties[1]).DoubleValue = 1.0;
            ((DoubleProperty)properties[2]).DoubleValue = center.X;
            ((DoubleProperty)properties[3]).DoubleValue = center.Y;
        }

        #endregion

        #region --- Build UI representation ---

        public override bool hasCustomUI()
        {
            return true;
        }

        public override Control createConfigurationControl(DataTransformationConfigurationProperties properties)
        {
            return new PerspectiveTransformationUI(properties);
        }

        public override bool hasCustomTool()
        {
            return true;
        }

        public override DataTransformationConfigurationTool createConfigurationTool()
        {
            return new PerspectiveTransformationTool();
        }

        #endregion

        #region --- Transformation creation

        public override DataTransformation createTransformation()
        {
            return new PerspectiveTransformation();
        }

        /// <summary>
        /// Copies the four values into a new transformation, reading them by the index constants.
        /// </summary>
        public override DataTransformation createTransformation(Property[] properties)
        {
            return new PerspectiveTransformation
            {
                Zoom1 = ((DoubleProperty)properties[PerspectiveTransformationDescriptor.FRONTPLANE]).DoubleValue,
                Zoom2 = ((DoubleProperty)properties[PerspectiveTransformationDescriptor.BACKPLANE]).DoubleValue,
                Center = new Point2D(
                    ((DoubleProperty)properties[PerspectiveTransformationDescriptor.CENTERX]).DoubleValue,
                    ((DoubleProperty)properties[PerspectiveTransformationDescriptor.CENTERY]).DoubleValue)
            };
        }
        #endregion
    }
}
