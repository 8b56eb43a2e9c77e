/*
 * Describes the Crop transformation: its identity, a set of eight integer properties for the x, y,
 * plane and frame bounds, and the factories for its UI, tool and transformation object. The
 * properties mirror the transformation range, and PropertyChanged works in both directions: it
 * clamps an edited value to the image and current bounds, writes the corrected value back into the
 * property, and reshapes the range. Because the crop is held in the range, the created
 * CropTransformation takes no properties. The constants LEFT through LASTFRAME are both the
 * property ids and their positions in the array, which PropertyChanged relies on to find the
 * edited property.
 */
using calnera.data.transformation.control.interaction;
using calnera.ImageAbstraction;
// using calnera.ImageAbstractionHelpers; (not in this code base; nothing of it is used here)
using System;


namespace calnera.data.transformation.general
{
    using calnera.browser;
	using calnera.browser.filter;
    using System.Drawing;
	using System.Windows.Forms;


    /// <summary>
    /// Property array index and property id are the same number, LEFT = 0 up to LASTFRAME = 7.
    /// </summary>
    class CropTransformationDescriptor : DataTransformationDescriptor
    {
        public const int LEFT       = 0;
        public const int RIGHT      = 1;
        public const int TOP        = 2;
        public const int BOTTOM     = 3;
        public const int FIRSTPLANE = 4;
        public const int LASTPLANE  = 5;
        public const int FIRSTFRAME = 6;
        public const int LASTFRAME  = 7;


        public CropTransformationDescriptor()
        {
            Id = "calnera.data.transformation.general.CropTransformation";
            Name = "Crop";
            Description = "Allows a crop of the data and provides simpler controls for defining the desired cropped range." + Environment.NewLine 
                        + "As this transformation updates the source range accordingly, it can be used as a first step for restricting the range of all other transformations.";
            Category = CATEGORY_GENERAL;
            HelpId = 3003;
        }

        public override String GetSuffix()
        {
            return "cropped";
        }

        /// <summary>
        /// Properties are rebuilt only when the range changes, not on other dependencies.
        /// </summary>
        public override bool arePropertiesDependingOn(PropertyDependency dependency)
        {
            return dependency == PropertyDependency.Range;
        }

        /// <summary>
        /// Existing properties are kept and refilled from the new range; only the first call builds
        /// the array.
        /// </summary>
        public override Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange, Property[] oldProperties, PropertyDependencySet changedDependencies)
        {
            if (oldProperties != null)
            {
                updateProperties(range, oldProperties);
                return oldProperties;
            }

            int left = 0;
            int right = 0;
            int top = 0;
            int bottom = 0;
            int firstPlane = 0;
            int lastPlane = 0;
            int firstFrame = 0;
            int lastFrame = 0;

            // A null range leaves all eight values at 0.
            if (range != null)
            {
                Rectangle connectedBounds = range.Bounds;
                left = connectedBounds.Left;
                // Right and Bottom are the exclusive edges of the Rectangle: bounds at x 10 with
                // width 100 give Left 10 and Right 110.
                right = connectedBounds.Right;
                top = connectedBounds.Top;
                bottom = connectedBounds.Bottom;

                firstPlane = range.Planes.First;
                lastPlane = range.Planes.Last;

                firstFrame = range.Frames.First;
                lastFrame = range.Frames.Last;
            }

            Property[] properties = new Property[8];
            properties[0] = new IntegerProperty(LEFT, "Left", left);
            properties[0].Category = "X-Axis";
            properties[0].Description = "Define the lower bound on the x-axis";
            properties[1] = new IntegerProperty(RIGHT, "Right", right);
            properties[1].Category = "X-Axis";
            properties[1].Description = "Define the upper bound on the x-axis";
            properties[2] = new IntegerProperty(TOP, "Top", top);
            properties[2].Category = "Y-Axis";
            properties[2].Description = "Define the lower bound on the y-axis";
            properties[3] = new IntegerProperty(BOTTOM, "Bottom", bottom);
            properties[3].Category = "Y-Axis";
            properties[3].Description = "Define the upper bound on the y-axis";
            properties[4] = new IntegerProperty(FIRSTPLANE, "First", firstPlane);
            properties[4].Category = "Planes";
            properties[4].Description = "Define the first plane";
            properties[5] = new IntegerProperty(LASTPLANE, "Last", lastPlane);
            properties[5].Category = "Planes";
            properties[5].Description = "Define the last plane";
            properties[6] = new IntegerProperty(FIRSTFRAME, "First", firstFrame);
            properties[6].Category = "Frames";
            properties[6].Description = "Define the first time point";
            properties[7] = new IntegerProperty(LASTFRAME, "Last", lastFrame);
            properties[7].Category = "Frames";
            properties[7].Description = "Define the last time point";
            return properties;
        }

        /// <summary>
        /// Copies the range's current bounds, planes and frames into an existing property array by
        /// the index constants; a null range sets all to 0.
        /// </summary>
        public void updateProperties(DataTransformationRange range, Property[] properties)
        {
            int left = 0;
            int right = 0;
            int top = 0;
            int bottom = 0;
            int firstPlane = 0;
            int lastPlane = 0;
            int firstFrame = 0;
            int lastFrame = 0;

            if (range != null)
            {
                Rectangle connectedBounds = range.Bounds;
                left = connectedBounds.Left;
                right = connectedBounds.Right;
                top = connectedBounds.Top;
                bottom = connectedBounds.Bottom;

                firstPlane = range.Planes.First;
                lastPlane = range.Planes.Last;

                firstFrame = range.Frames.First;
                lastFrame = range.Frames.Last;
            }
            ((IntegerProperty)properties[LEFT]).IntValue = left;
            ((IntegerProperty)properties[RIGHT]).IntValue = right;
            ((IntegerProperty)properties[TOP]).IntValue = top;
            ((IntegerProperty)properties[BOTTOM]).IntValue = bottom;
            ((IntegerProperty)properties[FIRSTPLANE]).IntValue = firstPlane;
            ((IntegerProperty)properties[LASTPLANE]).IntValue = lastPlane;
            ((IntegerProperty)properties[FIRSTFRAME]).IntValue = firstFrame;
            ((IntegerProperty)properties[LASTFRAME]).IntValue = lastFrame;
        }

        /// <summary>
        /// Sets the properties to the whole image and also widens the range to match, so the crop
        /// is undone in both places.
        /// </summary>
        public override void resetProperties(DataTransformationRange range, Property[] properties)
        {
            int left = 0;
            int right = 0;
            int top = 0;
            int bottom = 0;
            int firstPlane = 0;
            int lastPlane = 0;
            int firstFrame = 0;
            int lastFrame = 0;

            if (range != null && range.Image != null)
            {
                Rectangle connectedBounds = range.Image.Bounds.Bounds2D;
                left = connectedBounds.Left;
                right = connectedBounds.Right;
                top = connectedBounds.Top;
                bottom = connectedBounds.Bottom;

                firstPlane = 0;
                // MaxZ and MaxT are used as inclusive last indices, so planes run from 0 to MaxZ.
                lastPlane = range.Image.Bounds.MaxZ;

                firstFrame = 0;
                lastFrame = range.Image.Bounds.MaxT;

                range.Bounds = connectedBounds;
                range.Planes = new Range(firstPlane,lastPlane);
                range.Frames = new Range(firstFrame,lastFrame);
            }
            ((IntegerProperty)properties[LEFT]).IntValue = left;
            ((IntegerProperty)properties[RIGHT]).IntValue = right;
            ((IntegerProperty)properties[TOP]).IntValue = top;
            ((IntegerProperty)properties[BOTTOM]).IntValue = bottom;
            ((IntegerProperty)properties[FIRSTPLANE]).IntValue = firstPlane;
            ((IntegerProperty)properties[LASTPLANE]).IntValue = lastPlane;
            ((IntegerProperty)properties[FIRSTFRAME]).IntValue = firstFrame;
            ((IntegerProperty)properties[LASTFRAME]).IntValue = lastFrame;
        }

        /// <summary>
        /// Every property influence is reported as affected.
        /// </summary>
        public override bool arePropertiesInfluencing(PropertyInfluence influence)
        {
            return true;
        }

        /// <summary>
        /// Clamps the edited value, writes the clamped value back only when it differs, and then
        /// changes just the matching edge of the range.
        /// </summary>
        public override void PropertyChanged(DataTransformationRange range, Property[] properties, Property property)
        {
            if (range == null || range.Image == null)
            {
                return;
            }
            IntegerProperty integerProp = (IntegerProperty)property;

            // Works because createProperties puts each property at the index of its id constant.
            int index = Array.IndexOf(properties, property);

            int value = integerProp.IntValue;

            switch (index)
            {
                case LEFT:
                    {
                        // Left is kept between the image's left edge and one less than the current
                        // right edge, so width stays at least 1; with Right 200 an entry of 250
                        // becomes 199.
                        int newValue = Math.Max(range.Image.Bounds.Bounds2D.Left, Math.Min(value, range.Bounds.Right - 1));
                        if (newValue != value)
                        {
                            integerProp.IntValue = newValue;
                        }
                        Rectangle oldBounds = range.Bounds;
                        // Right stays fixed, so the width shrinks or grows by however far Left
                        // moved.
                        Rectangle newBounds = new Rectangle(newValue, oldBounds.Top, oldBounds.Right - newValue, oldBounds.Height);
                        range.Bounds = newBounds;
                        break;
                    }
                case RIGHT:
                    {
                        // Right is kept between Left + 1 and the image's right edge; with Left 10,
                        // an entry of 5 becomes 11.
                        int newValue = Math.Min(Math.Max(range.Bounds.Left + 1, value), range.Image.Bounds.Bounds2D.Right);
                        if (newValue != value)
                        {
                            integerProp.IntValue = newValue;
                        }
                        Rectangle oldBounds = range.Bounds;
                        Rectangle newBounds = new Rectangle(oldBounds.Left, oldBounds.Top, newValue - oldBounds.Left, oldBounds.Height);
                        range.Bounds = newBounds;
                        break;
                    }
                case TOP:
                    {
                        // Top follows the same rule as Left, limited by the image top and by
                        // Bottom - 1.
                        int newValue = Math.Max(range.Image.Bounds.Bounds2D.Top, Math.Min(value, range.Bounds.Bottom - 1));
                        if (newValue != value)
                        {
                            integerProp.IntValue = newValue;
                        }
                        Rectangle oldBounds = range.Bounds;
                        Rectangle newBounds = new Rectangle(oldBounds.Left, newValue, oldBounds.Width, oldBounds.Bottom - newValue);
                        range.Bounds = newBounds;
                        break;
                    }
                case BOTTOM:
                    {
                        // Bottom follows the same rule as Right, limited by Top + 1 and the image
                        // bottom.
                        int newValue = Math.Min(Math.Max(range.Bounds.Top + 1, value), range.Image.Bounds.Bounds2D.Bottom);
                        if (newValue != value)
                        {
                            integerProp.IntValue = newValue;
                        }
                        Rectangle oldBounds = range.Bounds;
                        Rectangle newBounds = new Rectangle(oldBounds.Left, oldBounds.Top, oldBounds.Width, newValue - oldBounds.Top);
                        range.Bounds = newBounds;
                        break;
                    }
                case FIRSTPLANE:
                    {
                        // First and last planes are clamped only to 0 through MaxZ; the other end
                        // of the plane range is left unchanged.
                        int newValue = Math.Max(0, Math.Min(value, range.Image.Bounds.MaxZ));
                        if (newValue != value)
                        {
                            integerProp.IntValue = newValue;
                        }
                        range.Planes = new Range(newValue, range.Planes.Last);
                        break;
                    }
                case LASTPLANE:
                    {
                        int newValue = Math.Max(0, Math.Min(value, range.Image.Bounds.MaxZ));
                        if (newValue != value)
                        {
                            integerProp.IntValue = newValue;
                        }
                        range.Planes = new Range(range.Planes.First, newValue);
                        break;
                    }
                case FIRSTFRAME:
                    {
                        // Frames use the same clamping as planes, with MaxT as the upper limit.
                        int newValue = Math.Max(0, Math.Min(value, range.Image.Bounds.MaxT));
                        if (newValue != value)
                        {
                            integerProp.IntValue = newValue;
                        }
                        range.Frames = new Range(newValue, range.Frames.Last);
                        break;
                    }
                case LASTFRAME:
                    {
                        int newValue = Math.Max(0, Math.Min(value, range.Image.Bounds.MaxT));
                        if (newValue != value)
                        {
                            integerProp.IntValue = newValue;
                        }
                        range.Frames = new Range(range.Frames.First, newValue);
                        break;
                    }
            }
        }

        public override bool hasCustomUI()
        {
            return true;
        }

        /// <summary>
        /// The properties wrapper given here is passed straight into the custom crop UI.
        /// </summary>
        public override System.Windows.Forms.Control createConfigurationControl(calnera.data.transformation.control.interaction.DataTransformationConfigurationProperties properties)
        {
            return new CropTransformationUI(properties);
        }

        public override bool hasCustomTool()
        {
            return true;
        }

        public override DataTransformationConfigurationTool createConfigurationTool()
        {
            return new CropTransformationTool();
        }

        public override DataTransformation createTransformation()
        {
            return new CropTransformation();
        }

        /// <summary>
        /// The properties are not read because the crop is carried by the range, not by the
        /// transformation.
        /// </summary>
        public override DataTransformation createTransformation(Property[] properties)
        {
            return new CropTransformation();
        }
    }
}
