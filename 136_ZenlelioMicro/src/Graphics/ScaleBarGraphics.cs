/*
 * Draws an image scale bar: a horizontal or vertical line whose pixel length is snapped to a round
 * physical distance (1, 2, 5 or 10 times a power of ten in the Scaling's unit), labelled with that
 * distance. ComputeScaleBarLength does the snapping, writes Length, which moves the second
 * endpoint, and rewrites the label format. Placement is measured back from the right and bottom
 * image borders, as a fraction of the size or as pixel offsets per SelectedDistanceType, and is
 * redone when those settings change. With the image-accessor option on, assigning
 * ActualSubsetBounds resizes or shifts the bar to follow the image.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Instrumentation;
using Zenlelio.Micro.IO;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The first string matches the name handed to the base constructor and the TheCategory
    /// constant.
    /// </summary>
    [GraphicElement("ScaleBarGraphics", "Overlay")]
    public class ScaleBarGraphics : LineGraphics, IHasScaling, IHasSubsetBounds, IHasRoiBounds
    {
        #region Public properties

        /// <summary>
        /// Indicates if position will be changed automatically when image size will change.
        /// </summary>
        public bool CanAdjustPosition { get; set; } = true;

        /// <summary>
        /// Gets the types of distance.
        /// </summary>
        public MetadataListItemCollection TypesOfDistance
        {
            get
            {
                // Filled once by the constructor with the two distance types, Relative and
                // Absolute.
                return typesOfDistance;
            }
        }

        /// <summary>
        /// Gets or sets the type of the selected distance.
        /// </summary>
        public DistanceType SelectedDistanceType
        {
            get => selectedDistanceType;
            set
            {
                // Raises a change only on a real change; the OnPropertyChanged override below
                // re-places the bar when it sees this name.
                if (selectedDistanceType != value)
                {
                    selectedDistanceType = value;
                    OnThisPropertyChanged(nameof(SelectedDistanceType));
                }
            }
        }

        /// <summary>
        /// Gets or sets horizontal absolute offset from the right border in pixels.
        /// </summary>
        public int AbsoluteOffsetX
        {
            get => absoluteOffsetX;
            set
            {
                // Values outside 0 to the bounds' SizeX, or any value while no bounds are set, are
                // dropped without an error, so bounds must be assigned before this offset.
                // Example: with SizeX 1000, a value of 1200 is ignored and the old offset stays.
                // The offset runs from the right border to the bar's centre; see
                // SetHorizontalPositionWithPredefinedDistance.
                if (absoluteOffsetX != value && this.actualSubsetBounds != null && value <= this.actualSubsetBounds.SizeX && value >= 0)
                {
                    absoluteOffsetX = value;
                    OnThisPropertyChanged(nameof(AbsoluteOffsetX));
                }
            }
        }

        /// <summary>
        /// Gets or sets vertical absolute offset from the bottom border in pixels.
        /// </summary>
        public int AbsoluteOffsetY
        {
            get => absoluteOffsetY;
            set
            {
                // Same rule as the X offset, checked against SizeY and measured from the bottom
                // border; with no bounds, loading or copying an offset keeps the default of 100.
                if (absoluteOffsetY != value && this.actualSubsetBounds != null && value <= this.actualSubsetBounds.SizeY && value >= 0)
                {
                    absoluteOffsetY = value;
                    OnThisPropertyChanged(nameof(AbsoluteOffsetY));
                }
            }
        }

        /// <summary>
        /// The maximum absolute offset for X.
        /// </summary>
        public int MaximumAbsoluteOffsetX
        {
            get => maximumAbsoluteOffsetX;
            private set
            {
                // Only set from AdjustMaximumAbsoluteOffsets, which derives it from the bounds and
                // the current length; the absolute offset setters check against SizeX and SizeY,
                // not against these limits.
                if (maximumAbsoluteOffsetX != value)
                {
                    maximumAbsoluteOffsetX = value;
                    OnThisPropertyChanged(nameof(MaximumAbsoluteOffsetX));
                }
            }
        }

        /// <summary>
        /// The maximum absolute offset for Y.
        /// </summary>
        public int MaximumAbsoluteOffsetY
        {
            get => maximumAbsoluteOffsetY;
            private set
            {
                if (maximumAbsoluteOffsetY != value)
                {
                    maximumAbsoluteOffsetY = value;
                    OnThisPropertyChanged(nameof(MaximumAbsoluteOffsetY));
                }
            }
        } 

        /// <summary>
        /// Gets or sets horizontal relative offset from the right border.
        /// </summary>
        public double RelativeOffsetX
        {
            get => relativeOffsetX;
            set
            {
                if (relativeOffsetX != value)
                {
                    // Unlike the absolute offsets, an out-of-range value throws instead of being
                    // ignored, and NaN fails the test and throws too. 0 puts the bar's reference
                    // point on the right border and 1 on the left (see CalculateRelativePosition).
                    if (value >= 0 && value <= 1.0)
                    {
                        relativeOffsetX = value;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(nameof(RelativeOffsetX));
                    }

                    OnThisPropertyChanged(nameof(RelativeOffsetX));
                }
            }
        }

        /// <summary>
        /// Gets or sets vertical relative offset from the bottom border.
        /// </summary>
        public double RelativeOffsetY
        {
            get => relativeOffsetY;
            set
            {
                if (relativeOffsetY != value)
                {
                    // Same range check as RelativeOffsetX; 0 puts the reference point on the
                    // bottom border and 1 on the top.
                    if (value >= 0 && value <= 1.0)
                    {
                        relativeOffsetY = value;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(nameof(RelativeOffsetY));
                    }

                    OnThisPropertyChanged(nameof(RelativeOffsetY));
                }
            }
        }

        public bool IsUpdatedWithImageAccessor
        {
            get
            {
                // The option is read from the options service on first access and cached in the
                // nullable field for the life of this instance, defaulting to false, so later
                // changes of the option do not reach an existing bar. GetService is used here, not
                // TryGetService as in SetDefaults.
                if (!this.isUpdatedWithImageAccessor.HasValue)
                {
                    this.isUpdatedWithImageAccessor = ApplicationServiceProvider.Instance.GetService<ISimpleOptionsService>().GetValue("UpdateScaleBarWithImageAccessor", false);
                }
                return this.isUpdatedWithImageAccessor.Value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets fixed defaults only: top-centred annotation, large bar endings at both ends,
        /// rotation disabled, strokes that zoom with the image and the distance-type list. No
        /// endpoints or length are set; SetDefaults, ResizeTo or InitCore supply those.
        /// </summary>
        public ScaleBarGraphics()
            : base("ScaleBarGraphics")
        {
            this.TextRotationBehavior = Graphics.TextRotationBehavior.ElementAligned;
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines
                                | GraphicElementMetadata.GraphicElementFeatures.HasFill
                                | GraphicElementMetadata.GraphicElementFeatures.HasText
                                | GraphicElementMetadata.GraphicElementFeatures.HasLineBegin
                                | GraphicElementMetadata.GraphicElementFeatures.HasLineEnd
                                | GraphicElementMetadata.GraphicElementFeatures.HasNoTextRotationBehavior
                                | GraphicElementMetadata.GraphicElementFeatures.HasNoInsideAlignment));
            this.RelativeTextPosition = RelativePosition.TopCenter;
            this.IsAnnotationVisible = true;
            this.IsRotationEnable = false;
            this.IsViewerRotationIndependent = true;
            this.IsTextSaved = true;
            InitializeTypesOfDistanceItems();
            this.StrokeZoomWithImage = true;
            this.LineBeginStyle = LineEndingsStyle.LargeBar;
            this.LineEndStyle = LineEndingsStyle.LargeBar;
        }

        /// <summary>
        /// Gets or sets the orientation of the bar.
        /// </summary>
        /// <value>The orientation.</value>
        public Orientation Orientation
        {
            get => orientation;
            set
            {
                // Changing orientation does not move the endpoints; callers such as TransformCore
                // and AdjustElementSizeAndCenterCore rewrite them right after. The annotation is
                // switched to AlignPosition so it is laid out against the bar again, and Geometry
                // is raised because GetGeometryCore builds a differently shaped box per
                // orientation.
                if (orientation != value)
                {
                    orientation = value;

                    GraphicElementText textElement = TextCollection.GetTextElement("Annotation");
                    if (textElement != null)
                    {
                        textElement.PositionType = GraphicElementText.TextPositionType.AlignPosition;
                    }

                    OnPropertyChanged("Geometry");
                    this.OnVisualPropertyChanged(nameof(Orientation));
                }
            }
        }

        /// <summary>
        /// Gets or sets scaling.
        /// </summary>
        /// <value>The scaling.</value>
        public Scaling Scaling
        {
            get => scaling;
            set
            {
                // Assigned without an equality check, so every assignment, even of the same
                // object, re-snaps the current length to a round distance in the new scaling and
                // rewrites the label. A current length of 0 is treated as the 100-pixel default
                // inside ComputeScaleBarLength.
                scaling = value;
                ComputeScaleBarLength(this.length);
                this.OnVisualPropertyChanged(nameof(Scaling));
            }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>The length.</value>
        public double Length
        {
            get
            {
                return this.length;
            }
            set
            {
                // Negative values are ignored. The change must exceed a relative tolerance of
                // 1e-14 times the smaller nonzero magnitude, so tiny floating-point differences do
                // not move an endpoint or raise events. Example: from 100, a new value of
                // 100.0000000000005 differs by 5e-13, below the tolerance of 1e-12, and is
                // ignored.
                if (value >= 0 && this.length != value)
                {
                    const double coefficient = 1e-14;
                    double epsilon = 0;
                    if (value == 0)
                    {
                        epsilon = this.length * coefficient;
                    }
                    else if (this.length == 0)
                    {
                        epsilon = value * coefficient;
                    }
                    else
                    {
                        epsilon = System.Math.Min(System.Math.Abs(value), System.Math.Abs(this.length)) * coefficient;
                    }

                    double distance = System.Math.Abs(value - this.length);
                    if (distance > epsilon)
                    {
                        this.length = value;
                        // Only the second endpoint moves: X1 and Y1 stay fixed, and ResetX2 or
                        // ResetY2 keeps the bar pointing in the same direction as before.
                        if (this.orientation == Orientation.Horizontal)
                        {
                            ResetX2();
                        }
                        else
                        {
                            ResetY2();
                        }

                        OnPropertyChanged("Geometry");
                        this.OnVisualPropertyChanged(nameof(Length));
                    } 
                }
            }
        }

        /// <summary>
        /// Gets or sets bounds of the corresponding image for which this scale was created.
        /// </summary>
        public SubsetBounds ActualSubsetBounds
        {
            get => actualSubsetBounds;
            set
            {
                // The handler runs before the field is replaced, so while it runs
                // actualSubsetBounds still holds the old bounds; RecalculateLengthAndPosition
                // relies on that when it passes the field to ResetPosition as the old bounds.
                // Swapping these two lines would make that call compare the new bounds with
                // themselves.
                this.OnSubsetBoundsChanged(this.actualSubsetBounds, value);
                this.actualSubsetBounds = value;
            }
        }

        /// <summary>
        /// When true, SetTheDefaultPosition places the bar from the offsets, and a bounds size
        /// change re-places it; when false, a size change shifts it with the bounds instead.
        /// UpdateScaleBarPosition and OnSubsetBoundsChanged force it on only for one call.
        /// </summary>
        public bool SetDefaultPosition { get; set; }

        public bool UseRoiBounds { get; set; }

        public bool KeepRelativeDistanceToBorder { get; set; }

        /// <summary>
        /// Recorded by TransformForScalingUpdateCore as the fixed centre of the last scaling
        /// transform; the relative-distance adjustments compare it with X1 or Y1 to decide which
        /// end to map. Nothing in this class clears it.
        /// </summary>
        public Point? LastScaleTransformCenter { get; set; }

        public override string Subkey
        {
            get
            {
                return this.Name;
            }
        }

        /// <summary>
        /// Resize and set the correct position of the scalebar.
        /// </summary>
        /// <param name="bounds">The bounds of the image we use to resize.</param>
        public void ResizeTo(SubsetBounds bounds, Scaling scaling)
        {
            // When image size updated with image accessor, subset bounds starting point and width add up to the image width.
            // Starting point can be larger than 0 when only a part of image is visible. In order to properly compute what's the absolute left border we need to set starting point to 0.
            var subsetBounds = bounds.Clone();
            // The start is zeroed on the copy only; the caller's bounds keep their start, which is
            // applied afterwards as a translation. Example: bounds starting at (300, 0) with size
            // 700x500 are laid out as 0..700 and then moved right by 300.
            subsetBounds.StartX = 0;
            subsetBounds.StartY = 0;
            this.StrokeZoomWithImage = true;
            // Goes through the property so OnSubsetBoundsChanged may react first;
            // SetDefaultsWithoutStyle then replaces length and position anyway and leaves
            // SetDefaultPosition true.
            ActualSubsetBounds = subsetBounds;
            SetDefaultsWithoutStyle(subsetBounds.SizeX, subsetBounds.SizeY, 0, 0, scaling);
            // TransformCore leaves length and orientation alone for non-scale transforms such as
            // this translation.
            this.Transform(new TranslateTransform(bounds.StartX, bounds.StartY));
        }
        
        public virtual void SetDefaults(double imageWidth, double imageHeight, 
            double imageLeft, double imageTop, Scaling scaling)
        {
            // Geometry and size come first; the high-contrast colours are only layered on top when
            // the option exists and is true, and a missing options service counts as off.
            this.SetDefaultsWithoutStyle(imageWidth, imageHeight, imageLeft, imageTop, scaling);

            var simpleOptionsService = ApplicationServiceProvider.Instance.TryGetService<ISimpleOptionsService>();
            var highContrast = simpleOptionsService?.GetValue(HighContrastOptionName, false) ?? false;
            if (highContrast)
            {
                this.Foreground = Brushes.Black;
                this.Stroke = Brushes.Black;
                this.Background = Brushes.Transparent;

                this.FillStyle = FillStyle.Solid;
                this.Fill = Brushes.White;
            }
        }

        public virtual void SetDefaultsWithoutStyle(double imageWidth, double imageHeight,
          double imageLeft, double imageTop, Scaling scaling)
        {
            // Fractional sizes are truncated, so a 999.7-pixel width gives a default length based
            // on 999, that is 99.9 before snapping.
            SubsetBounds bounds = new SubsetBounds((int)imageLeft, (int)imageTop, (int)imageWidth, (int)imageHeight);
            // The Scaling setter already snaps the previous length; the next line replaces that
            // with a tenth of the image width for a horizontal bar or of the height for a vertical
            // one, e.g. 160 for a 1600x1200 image, before snapping it to a round distance.
            this.Scaling = scaling;
            ComputeScaleBarLength(GetDefaultScalebarLength(bounds));

            // Left true afterwards, so later size changes of the bounds re-place the bar from its
            // offsets instead of shifting it.
            this.SetDefaultPosition = true;
            this.SetTheDefaultPosition(new Rect(imageLeft, imageTop, imageWidth, imageHeight));
            if (this.StrokeZoomWithImage) 
            {
                // Stroke is 1/300 of the image height but at least 1, e.g. 4 for a height of 1200;
                // the font size is fed the mean of width and height. Both happen only while
                // strokes zoom with the image; otherwise the current style is kept.
                this.StrokeThickness = System.Math.Max(imageHeight / 300.0, 1);
                this.SetFontSize((bounds.SizeX + bounds.SizeY) / 2.0);
            }
        }
        /// <summary>
        /// Computes the length of scalebar to have a pretty measure and adjust annotation text.
        /// </summary>
        /// <param name="initLength">length for</param>
        public virtual void ComputeScaleBarLength(double initLength)
        {
            // Zero, negative or tiny requests fall back to 100 pixels.
            if (initLength < double.Epsilon)
            {
                initLength = 100.0;        // default length
            }

            double localLength = 0.0;
            string formattedStr = null;
            var currentScaling = this.Scaling;

            double physSizeInUnit = 1.0;
            string unit = "px";
            // Without scaling, or with a unit size not above double.Epsilon, lengths stay in
            // pixels at one unit per pixel. The axis follows the current orientation, so
            // Orientation must be set before this is called.
            if (currentScaling != null)
            {
                string axis = "X";
                if (this.orientation == Orientation.Vertical)
                {
                    axis = "Y";
                }
                var tuple = currentScaling[axis].GetFormattedDistanceUnitItem();
                if (tuple.Value > double.Epsilon)
                {
                    unit = tuple.Unit;
                    physSizeInUnit = tuple.Value;
                }
            }
            // Pixel length goes to physical units, is rounded, and comes back to pixels. Example:
            // 370 px at 0.1 units per pixel is 37 units, rounded to 50, so the bar becomes 500 px
            // long and is labelled 50.
            double totalUnits = physSizeInUnit * initLength;    // total units along length
            double tickUnits = ComputeRoundedTickUnits(totalUnits);
            localLength = tickUnits / physSizeInUnit;    // finally, set scalebar length

            // Goes through the setter: this moves X2 or Y2 and raises Geometry, unless the change
            // lies within the setter's tolerance.
            Length = localLength;
            
            if (IsAnnotationVisible)
            {
                EnableAnnotationText(true);
                GraphicElementText annotateTextElement = TextCollection.GetTextElement("Annotation");
                if (annotateTextElement != null)
                {
                    string specifier = "{0:g}";
                    // Values of 1 or more use general formatting. Below 1, the value is first
                    // written in scientific form with one digit; the part after 'e' without its
                    // sign character gives the exponent size, and that many fixed decimals are
                    // used. Example: 0.05 gives exponent 2 and the label 0.05; an exponent of 6 or
                    // more switches to standard scientific notation such as 5E-006.
                    if (tickUnits < 1)
                    {
                        formattedStr = string.Format("{0:0.e0}", tickUnits);
                        string[] parts = formattedStr.Split('e');
                        if (parts != null && parts.Length == 2)
                        {
                            int exponent = Convert.ToInt32(parts[1].Substring(1));
                            if (exponent < 6)
                            {
                                specifier = "{0:0.";
                                exponent = Math.Min(exponent, 6);
                                for (int i = 0; i < exponent; i++)
                                {
                                    specifier += "0";
                                }
                                specifier += "}";
                            }
                            else
                            {
                                specifier = "{0:E0}";
                            }
                        }
                    }
                    // The final text is the number formatted for the current culture, a space and
                    // the unit, e.g. "50 px" without scaling.
                    formattedStr = string.Format(CultureInfo.CurrentCulture, specifier + " {1}", tickUnits, unit);
                    annotateTextElement.TextFormat = formattedStr;
                }
            }
        }

        /// <summary>
        /// This method is called when we scale an image. Transformation must be applied to the image and to the annotations.
        /// </summary>
        /// <param name="scale"></param>
        public override void ScaleImageTransform(double scale)
        {
            // The stored bounds are scaled in place and truncated to whole pixels by editing the
            // existing object rather than assigning the property, so OnSubsetBoundsChanged does
            // not run. The length is then read back from the endpoints without snapping, and the
            // label text is not rewritten.
            base.ScaleImageTransform(scale);
            if (ActualSubsetBounds != null) 
            {
                ActualSubsetBounds.StartX = (int)(ActualSubsetBounds.StartX * scale);
                ActualSubsetBounds.SizeX = (int)(ActualSubsetBounds.SizeX * scale);
                ActualSubsetBounds.StartY = (int)(ActualSubsetBounds.StartY * scale);
                ActualSubsetBounds.SizeY = (int)(ActualSubsetBounds.SizeY * scale);
            }
            SetLength();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Gets the rotation transformation.
        /// </summary>
        /// <param name="referencePoint">The reference point.</param>
        /// <param name="forMousePosition">if set to <c>true</c> [for mouse position].</param>
        /// <returns>The rotation transformation.</returns>
        protected override System.Windows.Media.Transform GetRotateTransformCore(Point referencePoint, bool forMousePosition = false)
        {
            // The reference point passed in is ignored: rotation always pivots on the top-left
            // corner of Bounds.
            Rect bounds = Bounds;
            referencePoint = new Point(bounds.X, bounds.Y);
            return base.GetRotateTransformCore(referencePoint, forMousePosition);
        }

        /// <summary>
        /// Core code for element loading from XML.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            IXStorage storageGeometry = st.GetElement("Geometry");
            if (storageGeometry != null)
            {
                // Current values act as defaults for missing entries. Orientation goes through its
                // setter, while the bounds go straight to the field, so no bounds-change handling
                // runs while loading.
                X1 = storageGeometry.GetElementValue("X1", X1);
                Y1 = storageGeometry.GetElementValue("Y1", Y1);
                X2 = storageGeometry.GetElementValue("X2", X2);
                Y2 = storageGeometry.GetElementValue("Y2", Y2);
                Orientation = storageGeometry.GetConvertedElementValue("Orientation", Orientation);
                if (storageGeometry.HasElement("SubsetBounds"))
                {
                    var boundsStorage = storageGeometry.GetElement("SubsetBounds");
                    actualSubsetBounds = new SubsetBounds();
                    actualSubsetBounds.LoadFromXml(boundsStorage);
                }
                
                // Length is taken from the loaded endpoints as they are, not snapped, so a stored
                // bar keeps its exact pixel length.
                SetLength();
            }

            IXStorage attributesStorage = st.GetElement("Attributes");
            if (attributesStorage != null)
            {
                // A missing StrokeZoomWithImage entry loads as false, unlike the constructor
                // default of true. The selected distance type is read as an attribute, the same
                // way SaveToXmlCore writes it.
                this.StrokeZoomWithImage = attributesStorage.GetElementValue("StrokeZoomWithImage", false);
                this.CanAdjustPosition = attributesStorage.GetElementValue(nameof(CanAdjustPosition), true);
                this.SelectedDistanceType = attributesStorage.GetConvertedAttributeValue(nameof(SelectedDistanceType), DistanceType.Relative);
                this.RelativeOffsetX = attributesStorage.GetElementValue(nameof(RelativeOffsetX), percentageOfWidth);
                this.RelativeOffsetY = attributesStorage.GetElementValue(nameof(RelativeOffsetY), percentageOfHeight);
                // These must follow the Geometry block: the absolute setters drop values while
                // bounds are missing or too small, so a file without SubsetBounds keeps the
                // 200/100 defaults. Stored relative values outside 0..1 throw.
                this.AbsoluteOffsetX = attributesStorage.GetElementValue(nameof(AbsoluteOffsetX), horizontalDistanceFromBorder);
                this.AbsoluteOffsetY = attributesStorage.GetElementValue(nameof(AbsoluteOffsetY), verticalDistanceFromBorder);
            }

            // Recomputed from the loaded bounds and length; does nothing when no bounds were
            // stored.
            this.AdjustMaximumAbsoluteOffsets(this.actualSubsetBounds);
        }

        /// <summary>
        /// Core code for element saving to XML.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            IXStorage attributesStorage = st.GetElement("Attributes");
            // Each attribute is added only when the storage does not already hold an entry of that
            // name, and nothing is added when there is no Attributes element.
            if (attributesStorage != null && attributesStorage.GetElement("StrokeZoomWithImage") == null) 
            {
                attributesStorage.AddElementValue("StrokeZoomWithImage", StrokeZoomWithImage);
            }

            if (attributesStorage != null && attributesStorage.GetElement(nameof(CanAdjustPosition)) == null)
            {
                attributesStorage.AddElementValue(nameof(CanAdjustPosition), CanAdjustPosition);
            }

            if (attributesStorage != null && attributesStorage.GetElement(nameof(SelectedDistanceType)) == null)
            {
                attributesStorage.SetConvertedAttributeValue(nameof(SelectedDistanceType), SelectedDistanceType);
            }

            if (attributesStorage != null && attributesStorage.GetElement(nameof(AbsoluteOffsetX)) == null)
            {
                attributesStorage.AddElementValue(nameof(AbsoluteOffsetX), AbsoluteOffsetX);
            }

            if (attributesStorage != null && attributesStorage.GetElement(nameof(AbsoluteOffsetY)) == null)
            {
                attributesStorage.AddElementValue(nameof(AbsoluteOffsetY), AbsoluteOffsetY);
            }

            if (attributesStorage != null && attributesStorage.GetElement(nameof(RelativeOffsetX)) == null)
            {
                attributesStorage.AddElementValue(nameof(RelativeOffsetX), RelativeOffsetX);
            }

            if (attributesStorage != null && attributesStorage.GetElement(nameof(RelativeOffsetY)) == null)
            {
                attributesStorage.AddElementValue(nameof(RelativeOffsetY), RelativeOffsetY);
            }


            // Written in the shape LoadFromXmlCore reads: the four endpoint coordinates, the
            // orientation and, when present, the bounds.
            IXStorage storageGeometry = st.OpenElement("Geometry");
            storageGeometry.SetElementValue("X1", X1);
            storageGeometry.SetElementValue("Y1", Y1);
            storageGeometry.SetElementValue("X2", X2);
            storageGeometry.SetElementValue("Y2", Y2);
            storageGeometry.SetConvertedElementValue("Orientation", Orientation);
            if (ActualSubsetBounds != null)
            {
                var boundsStorage = storageGeometry.AddElement("SubsetBounds");
                ActualSubsetBounds.SaveToXml(boundsStorage);
            }
        }

        /// <summary>
        /// Return the clone of current element.
        /// </summary>
        protected override GraphicElement CloneCore()
        {
            // Bounds are passed through Clone so the copy gets its own SubsetBounds, which
            // ScaleImageTransform edits in place. They are assigned before the absolute offsets
            // because those setters reject values while bounds are null; the assignment goes
            // through the property and so may run OnSubsetBoundsChanged on the clone.
            ScaleBarGraphics clone = base.CloneCore() as ScaleBarGraphics;

            clone.SetDefaultPosition = this.SetDefaultPosition;
            clone.SelectedDistanceType = this.SelectedDistanceType;
            clone.ActualSubsetBounds = ActualSubsetBounds?.Clone();
            clone.AbsoluteOffsetX = this.AbsoluteOffsetX;
            clone.AbsoluteOffsetY = this.AbsoluteOffsetY;
            clone.RelativeOffsetX = this.RelativeOffsetX;
            clone.RelativeOffsetY = this.RelativeOffsetY;

            return clone;
        }

        /// <summary>
        /// Absolute offsets are checked against this element's own bounds, so copying onto a bar
        /// without bounds leaves its absolute offsets unchanged while the relative ones are copied.
        /// </summary>
        protected override void CopyRenderPropertiesFromCore(GraphicElement referenceElement, bool raisePropertyChangedEvent = false)
        {
            base.CopyRenderPropertiesFromCore(referenceElement, raisePropertyChangedEvent);

            ScaleBarGraphics scaleBarGraphics = referenceElement as ScaleBarGraphics;
            if (scaleBarGraphics != null)
            {
                this.SetDefaultPosition = scaleBarGraphics.SetDefaultPosition;
                this.SelectedDistanceType = scaleBarGraphics.SelectedDistanceType;
                this.AbsoluteOffsetX = scaleBarGraphics.AbsoluteOffsetX;
                this.AbsoluteOffsetY = scaleBarGraphics.AbsoluteOffsetY;
                this.RelativeOffsetX = scaleBarGraphics.RelativeOffsetX;
                this.RelativeOffsetY = scaleBarGraphics.RelativeOffsetY;
            }
        }

        /// <summary>
        /// Apply the transform.
        /// </summary>
        protected override void TransformCore(System.Windows.Media.Transform transform)
        {
            // A null transform leaves the bar untouched.
            if (transform == null)
            {
                return;
            }

            // Every transform maps both endpoints; a rotation or skew can leave the bar diagonal,
            // and only the scale case below straightens it.
            Point pt1 = transform.Transform(new Point(X1, Y1));
            Point pt2 = transform.Transform(new Point(X2, Y2));
            X1 = pt1.X;
            Y1 = pt1.Y;
            X2 = pt2.X;
            Y2 = pt2.Y;

            // correct orientation
            if (transform is ScaleTransform)
            {
                // After scaling, the dominant axis decides the orientation, the length is
                // re-snapped to a round distance, and the bar is rebuilt centred on the old
                // midpoint. Example without scaling: endpoints (0,0) and (150,10) give a
                // horizontal bar; 150 rounds to 100 because a tie between 1 and 2 keeps 1, so the
                // bar runs from x 25 to 125 at y 5.
                Point center = new Point((X1 + X2) / 2, (Y1 + Y2) / 2);
                Vector size = new Vector(X2 - X1, Y2 - Y1);
                if (Math.Abs(size.X) >= Math.Abs(size.Y))
                {
                    // Horizontal
                    Orientation = Orientation.Horizontal;
                    ComputeScaleBarLength(Math.Abs(size.X));
                    // The endpoint move done inside the Length setter is overwritten here;
                    // rebuilding from the midpoint always leaves X1 left of X2, so a bar drawn
                    // right to left comes out left to right.
                    X1 = center.X - Length / 2.0;
                    Y1 = center.Y;
                    X2 = center.X + Length / 2.0;
                    Y2 = center.Y;
                }
                else
                {
                    // Vertical
                    Orientation = Orientation.Vertical;
                    ComputeScaleBarLength(Math.Abs(size.Y));
                    X1 = center.X;
                    Y1 = center.Y - Length / 2.0;
                    X2 = center.X;
                    Y2 = center.Y + Length / 2.0;
                }
            }
        }

        /// <summary>
        /// Apply a transform during a scaling update (when the scene's scaling has changed).
        /// Force the transform center if it was a scale transform
        /// </summary>
        /// <param name="transform"></param>
        protected override void TransformForScalingUpdateCore(System.Windows.Media.Transform transform)
        {
            if (transform == null)
            {
                return;
            }
            System.Windows.Media.Transform newForwardTransform = transform;
            // Force the center for the scaling
            if (transform is ScaleTransform)
            {
                // The incoming centre is dropped and the scale is applied about the first
                // endpoint, so X1 and Y1 stay put and only the far end moves; that point is
                // recorded for the later relative repositioning.
                ScaleTransform scaleTransform = transform as ScaleTransform;
                newForwardTransform = new ScaleTransform(scaleTransform.ScaleX, scaleTransform.ScaleY);
                ((ScaleTransform)newForwardTransform).CenterX = X1;
                ((ScaleTransform)newForwardTransform).CenterY = Y1;
                LastScaleTransformCenter = new Point(X1,Y1);
            }

            Point pt1 = newForwardTransform.Transform(new Point(X1, Y1));
            Point pt2 = newForwardTransform.Transform(new Point(X2, Y2));
            X1 = pt1.X;
            Y1 = pt1.Y;
            X2 = pt2.X;
            Y2 = pt2.Y;

            // correct orientation
            if (transform is ScaleTransform)
            {
                // Unlike TransformCore, the bar is not re-centred: after re-snapping, ResetX2 or
                // ResetY2 grows it from the fixed first endpoint in its existing direction. The
                // explicit reset also covers a snapped length equal to the old one, when the
                // Length setter moves nothing.
                Vector size = new Vector(X2 - X1, Y2 - Y1);
                if (Math.Abs(size.X) >= Math.Abs(size.Y))
                {
                    // Horizontal
                    Orientation = Orientation.Horizontal;
                    ComputeScaleBarLength(Math.Abs(size.X));
                    ResetX2();
                }
                else
                {
                    // Vertical
                    Orientation = Orientation.Vertical;
                    ComputeScaleBarLength(Math.Abs(size.Y));
                    ResetY2();
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The label position changes the box, so an extra change named after
            // GraphicEditFlags.ResizeOnly is raised.
            if (e.PropertyName == "RelativeTextPosition")
            {
                OnPropertyChanged(GraphicEditFlags.ResizeOnly.ToString());
            }
            else if (e.PropertyName == "IsAnnotationVisible")
            {
                // Re-running the length calculation re-snaps the length and, when the label is
                // visible, recreates or refreshes its text; hiding the label does not clear the
                // text here.
                ComputeScaleBarLength(this.length);
            }
            else if (e.PropertyName == nameof(SelectedDistanceType))
            {
                // Switching between relative and absolute placement re-places the bar at once.
                this.UpdateScaleBarPosition();
            }
            else if ((this.selectedDistanceType == DistanceType.Relative && e.PropertyName == nameof(RelativeOffsetX)) ||
                    (this.selectedDistanceType == DistanceType.Relative && e.PropertyName == nameof(RelativeOffsetY)) ||
                    (this.selectedDistanceType == DistanceType.Absolute && e.PropertyName == nameof(AbsoluteOffsetX)) ||
                    (this.selectedDistanceType == DistanceType.Absolute && e.PropertyName == nameof(AbsoluteOffsetY)))
            {
                // Offset changes only move the bar when they belong to the active distance type;
                // the other pair is only stored. Every name still reaches the base handler below.
                UpdateScaleBarPosition();
            }

            base.OnPropertyChanged(e);
        }
        
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The box from GetGeometryCore is filled without an outline before the base draws line
            // and label, so the fill lies behind them.
            Geometry scaleBarRectangle = this.GetGeometry();
            if (scaleBarRectangle != null)
            {
                drawingContext.DrawGeometry(this.GetFillBrush(), null, scaleBarRectangle);
            }
            base.RenderCore(drawingContext, renderContext);
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
            {
                return;
            }

            // Every handle is drawn except the move handle, which spans the whole box.
            HandleCollection handles = this.GetHandles();
            if (handles != null)
            {
                Brush handleBrush = SharedResources.HandleBrush;
                Pen handlePen = this.GetHandlePen(renderContext);

                foreach (Handle handle in handles)
                {
                    HandleFlags flags = (HandleFlags)handle.OwnerContext;
                    if (flags == HandleFlags.TRANSLATE)
                    {
                        continue;
                    }

                    handle.Render(drawingContext, handleBrush, handlePen);
                }
            }
        }
		
        /// <summary>
        /// Apply init at startpoint.
        /// </summary>
        protected override void InitCore(Point startPoint)
        {
            // A new bar starts as a 5-pixel horizontal line to the right of the start point.
            X1 = startPoint.X;
            Y1 = startPoint.Y;
            X2 = startPoint.X + 5;
            Y2 = startPoint.Y;
        }

        protected override string GetIconNameCore()
        {
            return "OverlayScaleBar";
        }

        /// <summary>
        /// Get geometry by states.
        /// </summary>
        protected override Geometry GetGeometryCore()
        {
            // The base geometry supplies only the bar's extent; the result is a frozen rectangle
            // around bar and label, which RenderCore fills. The label text is the annotation
            // format, or empty when the label is hidden.
            Geometry circle = base.GetGeometryCore();
            string formattedText = string.Empty;     // length in pixel unit by default
            if (IsAnnotationVisible)
            {
                GraphicElementText annotateTextElement = TextCollection.GetTextElement("Annotation");
                if (annotateTextElement != null)
                {
                    formattedText = annotateTextElement.TextFormat;
                }
            }

            // set font size and stroke
            double fontSize = Math.Max(1, FontSize);
            // When strokes do not zoom with the image, font size and padding are divided by the
            // last render scale, e.g. a 20-point font at a render scale of 2 is measured as 10.
            // NaN or tiny scales are ignored, and the size is capped at MaxFontSize.
            if (!StrokeZoomWithImage && !double.IsNaN(LastRenderScale) && LastRenderScale > 1e-6)
            {
                fontSize /= LastRenderScale;
            }
            fontSize = Math.Min(fontSize, MaxFontSize);

            FormattedText txt = new FormattedText(formattedText, CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                    fontSize, Foreground, 1);

            // Padding is at least twice the stroke thickness, e.g. 2 for a stroke of 1 against the
            // default addition of 1.0.
            double initWidthOffset = defaultBoundsWidthAddition < StrokeThickness * 2 ? StrokeThickness * 2 : defaultBoundsWidthAddition;
            double initHeightOffset = defaultBoundsHeightAddition < StrokeThickness * 2 ? StrokeThickness * 2 : defaultBoundsHeightAddition;
            if (!StrokeZoomWithImage && !double.IsNaN(LastRenderScale) && LastRenderScale > 1e-6)
            {
                initWidthOffset /= LastRenderScale;
                initHeightOffset /= LastRenderScale;
            }
           
            RectangleGeometry box = new RectangleGeometry();
            if (Orientation == Orientation.Horizontal)
            {
                // Horizontal case: box height is text height plus four paddings, and width is bar
                // extent plus two paddings, widened to the text when the text is longer.
                // boundyoffset moves the box left of the bar start and boundxoffset moves it up.
                // Example: extent 100, text 40x12, padding 2, label on top: the box is 104x20 and
                // runs from 16 above the line to 4 below it.
                double boundsHeight = txt.Height + 4 * initHeightOffset;
                bool boundsWidthTooSmall = false;
                double boundswidth = circle.Bounds.Width + 2* initWidthOffset;
                if (circle.Bounds.Width < txt.Width)
                {
                    boundsWidthTooSmall = true;
                    boundswidth = txt.Width + 2 * initWidthOffset;

                }
                double boundxoffset = initHeightOffset;
                double boundyoffset = initWidthOffset;
                if (boundsWidthTooSmall)
                {
                    // When the text is wider than the bar, the box is shifted left by the overhang
                    // according to the label's horizontal alignment: none for Left, half for
                    // Center, all of it for Right.
                    var horizontalPart = RelativeTextPosition.HorizontalPart();
                    switch (horizontalPart)
                    {
                        case RelativePosition.Left:
                            break;
                        case RelativePosition.Center:
                            boundyoffset += (txt.Width - circle.Bounds.Width) / 2.0;
                            break;
                        case RelativePosition.Right:
                            boundyoffset += txt.Width - circle.Bounds.Width;
                            break;
                    }
                }
                var verticalPart = RelativeTextPosition.VerticalPart();
                // The vertical part decides how far above the line the box starts; Center also
                // trims two paddings from the height.
                switch (verticalPart)
                {
                    case RelativePosition.Bottom:
                        boundxoffset += initHeightOffset;
                        break;
                    case RelativePosition.Center:
                        boundxoffset += txt.Height / 2.0;
                        boundsHeight -= 2 * initHeightOffset;
                        break;
                    case RelativePosition.Top:
                        boundxoffset += txt.Height + initHeightOffset;
                        break;
                }

                // The box starts at the smaller x, so a bar drawn right to left is covered too.
                if (X1 < X2)
                {
                    box.Rect = new Rect(X1 - boundyoffset, Y1 - boundxoffset, boundswidth, boundsHeight);
                }
                else
                {
                    box.Rect = new Rect(X2 - boundyoffset, Y1 - boundxoffset, boundswidth, boundsHeight);
                }
            }
            else
            {
                // Vertical case: the same sizes are computed along the bar and then swapped into
                // the rectangle, so boundsHeight becomes the box width and boundswidth its height;
                // boundyoffset moves left of X1 and boundxoffset up from the upper end. Bottom
                // adds no offset here, unlike the horizontal case.
                double boundsHeight = txt.Height + 4 * initHeightOffset;
                bool boundsWidthTooSmall = false;
                double boundswidth = circle.Bounds.Height + 2 * initWidthOffset;
                if (circle.Bounds.Height < txt.Width)
                {
                    boundsWidthTooSmall = true;
                    boundswidth = txt.Width + 2 * initWidthOffset;

                }
                double boundxoffset = initWidthOffset;
                double boundyoffset = initHeightOffset;
                if (boundsWidthTooSmall)
                {
                    var horizontalPart = RelativeTextPosition.HorizontalPart();
                    switch (horizontalPart)
                    {
                        case RelativePosition.Left:
                            break;
                        case RelativePosition.Center:
                            boundxoffset += (txt.Width - circle.Bounds.Height) / 2.0;
                            break;
                        case RelativePosition.Right:
                            boundxoffset += txt.Width - circle.Bounds.Height;
                            break;
                    }
                }
                var verticalPart = RelativeTextPosition.VerticalPart();
                switch (verticalPart)
                {
                    case RelativePosition.Top:
                        boundyoffset += txt.Height + initHeightOffset ;
                        break;
                    case RelativePosition.Center:
                        boundyoffset += txt.Height / 2.0;
                        boundsHeight -= 2 * initHeightOffset;
                        break;
                    case RelativePosition.Bottom:
                        break;
                }

                // Starts at the smaller y, so either drawing direction is covered.
                if (Y1 < Y2)
                {
                    box.Rect = new Rect(X1 - boundyoffset, Y1 - boundxoffset, boundsHeight, boundswidth);
                }
                else
                {
                    box.Rect = new Rect(X1 - boundyoffset, Y2 - boundxoffset, boundsHeight, boundswidth);
                }
            }

            // Freezing makes the returned geometry unmodifiable.
            box.Freeze();
            return box;
        }
        /// <summary>
        /// Returns handles by states.
        /// </summary>
        /// <returns>The collection of handles</returns>
        protected override HandleCollection GetHandlesCore()
        {
            // Order of handles: the two endpoints with a resize cursor along the bar's axis, X2Y2
            // first, then each text element's handles numbered in collection order, then a move
            // handle over Bounds. Endpoint handles the factory returns as null are skipped.
            HandleCollection result = new HandleCollection();
            IHandleFactory factory = GraphicElement.HandleFactory;

            if (orientation == Orientation.Vertical)
            {
                Handle handle1 = factory.CreateHandle(this, (int)HandleFlags.TRANSLATE_X2Y2, new Point(X2, Y2),
                    GeometryOrientation.Point, Cursors.SizeNS);
                if (handle1 != null)
                {
                    result.Add(handle1);
                }

                handle1 = factory.CreateHandle(this, (int)HandleFlags.TRANSLATE_X1Y1, new Point(X1, Y1),
                                 GeometryOrientation.Point, Cursors.SizeNS);
                if (handle1 != null)
                {
                    result.Add(handle1);
                }
            }
            else
            {
                Handle handle1 = factory.CreateHandle(this, (int)HandleFlags.TRANSLATE_X2Y2, new Point(X2, Y2),
                    GeometryOrientation.Point, Cursors.SizeWE);
                if (handle1 != null)
                {
                    result.Add(handle1);
                }

                handle1 = factory.CreateHandle(this, (int)HandleFlags.TRANSLATE_X1Y1, new Point(X1, Y1),
                                 GeometryOrientation.Point, Cursors.SizeWE);
                if (handle1 != null)
                {
                    result.Add(handle1);
                }
            }

            // text handles
            int count = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(result, count);
                count++;
            }

            result.Add(new Handle(this, (int)HandleFlags.TRANSLATE, new RectangleGeometry(this.Bounds), GraphicElement.MoveCursor));

            return result;
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            base.CopyGeometryFromCore(sourceElement);

            ScaleBarGraphics sourceBar = sourceElement as ScaleBarGraphics;
            if (sourceBar != null)
            {
                // Orientation and length go straight to the fields, bypassing their setters, so no
                // endpoint reset or change events happen here. Only a non-null source Scaling is
                // cloned in, through the setter, which re-snaps the copied length and rebuilds the
                // label; with a null source scaling this bar keeps its own.
                this.orientation = sourceBar.Orientation;
                this.length = sourceBar.Length;
                this.CanAdjustPosition = sourceBar.CanAdjustPosition;
                if(sourceBar.Scaling != null)
                    this.Scaling = sourceBar.Scaling.Clone();
            }
        }

        protected override double GetBoundsCenterXCore()
        {
            // The centre is the midpoint of the endpoints, independent of the label box.
            return (X1 + X2) / 2.0;
        }

        protected override double GetBoundsCenterYCore()
        {
            return (Y1 + Y2) / 2.0;
        }

        protected override double GetBoundsHeightCore()
        {
            // Width and height reported here are the stored length along the bar's axis and zero
            // across it, ignoring stroke and label.
            if (Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                return 0;
            }
            return length;
        }

        protected override double GetBoundsWidthCore()
        {
            if (Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                return length;
            }
            return 0;
        }

        protected override void AdjustElementSizeAndCenterCore(double cX, double cY, double w, double h)
        {
            // The larger of w and h picks the orientation, ties going horizontal; the size is
            // snapped and the bar rebuilt around (cX, cY) in its current direction, the multiplier
            // being -1 when it runs backwards. Example: w 300, h 40, X1 > X2: horizontal, 300
            // snaps to 200 without scaling, X1 = cX + 100, X2 = cX - 100. When both sizes are zero
            // or negative the bar collapses onto the centre and requests the 100-pixel default.
            if (h > w && h > 0)
            {
                Orientation = Orientation.Vertical;
                ComputeScaleBarLength(h);
                double modifierOffsetX = Y1 > Y2 ? -1 : 1;
                var centerOffsetoffset = Length / 2.0;
                X1 = cX;
                Y1 = cY - modifierOffsetX * centerOffsetoffset;
                X2 = cX;
                Y2 = cY + modifierOffsetX * centerOffsetoffset;
            }
            else if (w >= h && w > 0)
            {
                // By default when w == h we set Horizontal orientation
                Orientation = Orientation.Horizontal;
                ComputeScaleBarLength(w);
                double modifierOffsetY = X1 > X2 ? -1 : 1;
                var centerOffsetoffset = Length / 2.0;
                X1 = cX - modifierOffsetY * centerOffsetoffset;
                Y1 = cY;
                X2 = cX + modifierOffsetY * centerOffsetoffset;
                Y2 = cY;
            }
            else
            {
                // default ScaleBarGraphics
                X1 = cX;
                Y1 = cY;
                X2 = cX;
                Y2 = cY;
                ComputeScaleBarLength(0);
            }

        }

        /// <summary>
        /// Does nothing for this element.
        /// </summary>
        protected override void EnableMeasurementTextCore(bool enable)
        {
        }

        protected override void EnableAnnotationTextCore(bool enable)
        {
            // Finds the first text whose name contains "Annotation" and remembers its index.
            // Enabling adds one only when none exists; disabling keeps the element and just clears
            // its format, so the same element is reused on the next enable.
            bool found = false;
            int index = 0;
            foreach (GraphicElementText textElement in TextCollection)
            {
                if (textElement.Name.Contains("Annotation"))
                {
                    found = true;
                    break;
                }
                index++;
            }

            if (enable)
            {
                if (!found)
                {
                    // The new text is aligned to the bar, movable but not editable, and starts
                    // empty until ComputeScaleBarLength writes its format.
                    GraphicElementText text = new GraphicElementText("Annotation", this, string.Empty);
                    text.PositionType = GraphicElementText.TextPositionType.AlignPosition;
                    text.IsAlignEnable = true;
                    text.IsMovable = true;
                    text.IsEditable = false;
                    TextCollection.Add(text);
                }
            }
            else
            {
                if (found)
                {
                    TextCollection[index].TextFormat = string.Empty;
                }
            }
        }

        /// <summary>
        /// Enables or disables custom text element that supports a general purpose.
        /// </summary>
        /// <param name="enable"></param>
        /// <returns>If enable is set to true, returns custom text element. Null otherwise.</returns>
        protected override GraphicElementText EnableAndReturnCustomTextCore(bool enable)
        {
            // This element offers no custom text, whatever enable is.
            return null;
        }

        protected virtual void SetHorizontalPositionWithPredefinedDistance(Rect imageBounds)
        {
            // AbsoluteOffsetX is the distance from the right border to the bar's centre, and the
            // line sits AbsoluteOffsetY plus a tenth of the length above the bottom. If the image
            // is too small for an offset, that coordinate falls back to 0. Example: image 1000x800
            // at the origin, offsets 200/100, length 100: X1 750, X2 850, y 690.
            var length = this.Length;
            var layoutOffsetY = length * 0.1;
            X1 = imageBounds.Width > this.AbsoluteOffsetX + length / 2.0 ? imageBounds.Left + imageBounds.Width - AbsoluteOffsetX - length / 2.0 : 0;
            X2 = X1 + length;
            Y1 = imageBounds.Height > this.AbsoluteOffsetY + layoutOffsetY ? imageBounds.Top + imageBounds.Height - AbsoluteOffsetY - layoutOffsetY : 0;
            Y2 = Y1;
        }

        protected virtual void SetVerticalPositionWithPredefinedDistance(Rect imageBounds)
        {
            // Vertical counterpart: the line sits AbsoluteOffsetX plus a tenth of the length left
            // of the right border, and its centre is AbsoluteOffsetY above the bottom. Example:
            // image 1000x800, offsets 200/100, length 100: x 790, y from 650 to 750.
            var length = this.Length;
            var layoutOffsetX = length * 0.1;
            X1 = imageBounds.Width > this.AbsoluteOffsetX + layoutOffsetX ? imageBounds.Left + imageBounds.Width - AbsoluteOffsetX - layoutOffsetX : 0;
            X2 = X1;
            Y1 = imageBounds.Height > this.AbsoluteOffsetY + length ? imageBounds.Top + imageBounds.Height - AbsoluteOffsetY - length / 2.0 : 0;
            Y2 = Y1 + length;
        }

        #endregion

        #region Private methods

        private void UpdateScaleBarPosition()
        {
            // SetTheDefaultPosition does nothing while SetDefaultPosition is false, so the flag is
            // forced on for this call and restored afterwards. Without bounds nothing moves.
            bool setDefaultPosition = this.SetDefaultPosition;
            this.SetDefaultPosition = true;
            if (actualSubsetBounds != null)
            {
                this.SetTheDefaultPosition(new Rect(actualSubsetBounds.StartX, 
                                                    actualSubsetBounds.StartY,
                                                    actualSubsetBounds.SizeX,
                                                    actualSubsetBounds.SizeY));
            }
            this.SetDefaultPosition = setDefaultPosition;
        }

        private void SetLength()
        {
            // Raw distance between the endpoints along the bar's axis: no snapping, no endpoint
            // changes and no events, unlike the Length setter.
            if (Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                this.length = Math.Abs(X1 - X2);
            }
            else
            {
                this.length = Math.Abs(Y1 - Y2);
            }
        }

        private double ComputeRoundedTickUnits(double totalUnits)
        {
            // Returns the nearest of 1, 2, 5 or 10 times the power of ten of totalUnits: the value
            // is scaled into 1..10 by counting factors of ten, compared with 1 and tickSteps, and
            // scaled back. Ties keep the smaller step because only a strictly smaller difference
            // replaces the candidate. Examples: 37 becomes 3.7, nearest 5, giving 50; 0.013
            // becomes 1.3, giving 0.01; 7.5 stays at 5. Zero or negative input returns 0.
            if (totalUnits <= 0)
            {
                return 0.0;
            }

            // bring into range of 1-10
            int exp10toGrow = 0;
            int exp10toShrink = 0;
            double grownUnits = totalUnits;
            while (grownUnits < 1.0)
            {
                grownUnits *= 10.0;
                exp10toGrow++;
            }
            while (grownUnits > 10.0)
            {
                grownUnits /= 10.0;
                exp10toShrink++;
            }
            // grabbed range 1-10, find closest ticket unit, i.e. minimum abs of difference
            double resultingTicketUnits = System.Math.Abs(1.0 - grownUnits);
            double roundedUnits = 1.0;
            // 1.0 is the initial candidate, so tickSteps only holds the larger steps.
            foreach (double tick in this.tickSteps)
            {
                double diff = System.Math.Abs(tick - grownUnits);
                if (diff < resultingTicketUnits)
                {
                    resultingTicketUnits = diff;
                    roundedUnits = tick;
                }
            }
            // convert back to original range           
            double fittedUnits = roundedUnits * System.Math.Pow(10, (double)exp10toShrink) / System.Math.Pow(10, (double)exp10toGrow);
            return fittedUnits;
        }

        private void OnSubsetBoundsChanged(SubsetBounds oldBounds, SubsetBounds newBounds) 
        {
            // Nothing happens unless the image-accessor option is on. Then equal bounds do
            // nothing; newly gained bounds re-place the bar only if it lies outside them; a change
            // of SizeX, SizeY or SizeS re-derives length and position; a move of the start alone
            // shifts the bar with the bounds.
            if (!IsUpdatedWithImageAccessor)
            {
                return;
            }

            // Bounds judged equal by Matches cause no work at all, not even the Geometry refresh
            // below.
            if (oldBounds != null && newBounds != null && oldBounds.Matches(newBounds)) 
            {
                return;
            }

            if (oldBounds == null || newBounds == null)
            {
                // The bar's rectangle is built from X1, Y1 and its Width and Height truncated to
                // integers; a bar that still overlaps the new bounds keeps its place, and cleared
                // bounds leave it where it is.
                if (newBounds != null && !newBounds.IntersectsWith(new SubsetBounds((int)X1, (int)Y1, (int)Width, (int)Height)))
                {
                    bool setDefaultPosition = this.SetDefaultPosition;
                    this.SetDefaultPosition = true;
                    SetTheDefaultPosition(new Rect(newBounds.StartX, newBounds.StartY, newBounds.SizeX, newBounds.SizeY));
                    this.SetDefaultPosition = setDefaultPosition;
                }
            }
            else if (oldBounds.SizeX != newBounds.SizeX || oldBounds.SizeY != newBounds.SizeY || oldBounds.SizeS != newBounds.SizeS)
            {
                // oldBounds here is the same object as the field, since the setter assigns the new
                // bounds only after this handler returns.
                RecalculateLengthAndPosition(newBounds);
            }
            else //ResetPosition
            {
                // Same size with a different start: the bar is only shifted, subject to
                // CanAdjustPosition.
                ResetPosition(oldBounds, newBounds);
            }

            if (newBounds != null)
            {
                this.AdjustMaximumAbsoluteOffsets(newBounds);
            }

            // Raised even when bounds are cleared, so the box is rebuilt in every case that gets
            // this far.
            OnVisualPropertyChanged("Geometry");  // reset bounds and invalidate geometry
        }

        private void RecalculateLengthAndPosition(SubsetBounds newBounds) 
        {
            // Length comes first because the placement methods read Length. With
            // SetDefaultPosition false the bar is shifted instead, comparing the field, which
            // still holds the old bounds, with the new ones.
            AdjustLengthWithBoundsChange(newBounds);
            if (SetDefaultPosition)
            {
                SetTheDefaultPosition(new Rect(newBounds.StartX, newBounds.StartY, newBounds.SizeX, newBounds.SizeY));
            }
            else 
            {
                ResetPosition(this.actualSubsetBounds, newBounds);
            }

            if (this.StrokeZoomWithImage)
            {
                // SizeY and 300 are integers, so the division truncates: a height of 1000 gives a
                // stroke of 3, and anything under 600 gives 1.
                this.StrokeThickness = Math.Max(newBounds.SizeY / 300, 1);
                this.SetFontSize((newBounds.SizeX + newBounds.SizeY) / 2.0);
            }
        }

        private void ResetPosition(SubsetBounds oldBounds, SubsetBounds newBounds) 
        {
            // When CanAdjustPosition is false the bar keeps its coordinates. Otherwise endpoints
            // are first sorted so X1 and Y1 are the left and top ends, as the border distances in
            // AdjustPosition expect, and the bar loses its drawing direction.
            if (CanAdjustPosition) 
            {
                ReorderStartEndPoints();
                AdjustPosition(oldBounds, newBounds);
            }
        }

        private void AdjustLengthWithBoundsChange(SubsetBounds newBounds) 
        {
            ComputeScaleBarLength(GetDefaultScalebarLength(newBounds));
        }

        private double GetDefaultScalebarLength(SubsetBounds subsetBounds) 
        {
            // Horizontal bars use a tenth of the width, vertical ones a tenth of the height, e.g.
            // 204.8 for a 2048-pixel width; ComputeScaleBarLength then snaps this request.
            int dimension = Orientation.Equals(System.Windows.Controls.Orientation.Horizontal)
                                    ? subsetBounds.SizeX 
                                    : subsetBounds.SizeY;
            return dimension / 10.0; // We set the geometry length to 1/10 of the image width / height. Scale bar can only be called when an image is visible
        }

        private void ReorderStartEndPoints() 
        {
            // Sorted per axis independently; for a bar along one axis only one of the swaps
            // changes anything.
            if (X1 > X2)
            {
                var temp = X1;
                X1 = X2;
                X2 = temp;
            }

            if (Y1 > Y2)
            {
                var temp = Y1;
                Y1 = Y2;
                Y2 = temp;
            }
        }

        private void AdjustPosition(SubsetBounds oldBounds, SubsetBounds newBounds) 
        {
            // No shift without both bounds or when either is empty.
            if (oldBounds == null || newBounds == null ||
                oldBounds.IsEmpty || newBounds.IsEmpty) 
            {
                return; 
            }

            // Distances of the near end from the old left and top borders and of the far end from
            // the old right and bottom borders; absolute placement anchors the bar to whichever
            // border is closer.
            var distx1 = Math.Abs(X1 - oldBounds.StartX);
            var distx2 = Math.Abs(X2 - oldBounds.StartX - oldBounds.SizeX);
            var disty1 = Math.Abs(Y1 - oldBounds.StartY);
            var disty2 = Math.Abs(Y2 - oldBounds.StartY - oldBounds.SizeY);

            if (Orientation == Orientation.Horizontal)
            {
                AdjustHorizontalScaleBarPosition(oldBounds, newBounds, distx1, distx2, disty1, disty2);
            }
            else
            {
                AdjustVerticalScaleBarPosition(oldBounds, newBounds, distx1, distx2, disty1, disty2);
            }
        }

        private void AdjustHorizontalScaleBarPosition(SubsetBounds oldBounds, SubsetBounds newBounds, double distx1, double distx2, double disty1, double disty2)
        {
            // Relative mode scales positions with the bounds; absolute mode keeps the distance to
            // the nearer border and then refreshes the offset limits for the new bounds.
            if (this.SelectedDistanceType == DistanceType.Relative)
            {
                this.AdjustHorizontalScaleBarPositionWithRelativeDistance(oldBounds,newBounds,distx1,distx2);
            }
            else
            {
                this.AdjustHorizontalScaleBarPositionWithAbsoluteDistance(oldBounds, newBounds, distx1, distx2,
                    disty1, disty2);
                this.AdjustMaximumAbsoluteOffsets(newBounds);
            }
        }

        private void AdjustMaximumAbsoluteOffsets(SubsetBounds subsetBounds)
        {
            if (subsetBounds != null)
            {
                if (this.Orientation == Orientation.Horizontal)
                {
                    // Along the bar the limit is the size minus half the length, or 0 when the
                    // image is not longer than the bar; across it, the size minus a quarter of the
                    // length. Example: 1000x800 with a 100-pixel horizontal bar gives 950 and 775.
                    this.MaximumAbsoluteOffsetX = subsetBounds.SizeX > length
                        ? (int) (subsetBounds.SizeX - length / 2.0)
                        : 0;
                    this.MaximumAbsoluteOffsetY = (int) (subsetBounds.SizeY - length / 4.0);
                }
                else
                {
                    this.MaximumAbsoluteOffsetX = (int) (subsetBounds.SizeX - length / 4.0);
                    this.MaximumAbsoluteOffsetY = subsetBounds.SizeY > length
                        ? (int) (subsetBounds.SizeY - length / 2.0)
                        : 0;
                }
            }
        }

        private void AdjustHorizontalScaleBarPositionWithRelativeDistance(SubsetBounds oldBounds, SubsetBounds newBounds,
            double distx1, double distx2)
        {
            // The line's y is scaled about the bottom border, so its distance to the bottom
            // changes in proportion to the height.
            Y1 = GetRelativeDistanceY(Y1, oldBounds, newBounds);
            Y2 = Y1;

            // In case of a scale transform, we want to maintain distance from the center
            if (LastScaleTransformCenter.HasValue)
            {
                // If the last scaling centre coincides with X1, the left end is mapped and the
                // right end follows; otherwise the right end is mapped and the left end derived
                // from it, keeping the length.
                if (DoubleUtility.AreClose(LastScaleTransformCenter.Value.X, X1, 0.0001))
                {
                    X1 = GetRelativeDistanceX(X1, oldBounds, newBounds);
                    X2 = X1 + Length;
                }
                else
                {
                    X2 = GetRelativeDistanceX(X2, oldBounds, newBounds);
                    X1 = X2 - Length;
                }
            }
            else //"Classic" resize with anchor
            {
                // Without a recorded scaling centre the left end is mapped and the right end
                // follows at Length.
                X1 = GetRelativeDistanceX(X1, oldBounds, newBounds);
                X2 = X1 + Length;
            }
        }

        private void AdjustHorizontalScaleBarPositionWithAbsoluteDistance(SubsetBounds oldBounds, SubsetBounds newBounds,
            double distx1, double distx2, double disty1, double disty2)
        {
            // Start nearer the left border: follow the left border's move and clamp at 0.
            // Otherwise follow the right border's move; a negative result resets the right end to
            // Length, putting the bar at 0..Length. Example: old 0..1000, new 0..800, bar
            // 850..950: the right end moves by -200 to 750, so the bar spans 650..750.
            if (distx1 < distx2)
            {
                X1 += newBounds.StartX - oldBounds.StartX;
                if (X1 < 0)
                {
                    X1 = 0;
                }
                X2 = X1 + Length;
            }
            else
            {
                X2 += (newBounds.StartX + newBounds.SizeX) - (oldBounds.StartX + oldBounds.SizeX);
                if (X2 < 0)
                {
                    X2 = Length;
                }

                X1 = X2 - Length;
            }
            // Same rule vertically for the line's y; a negative result on the bottom side resets
            // it to the new height.
            if (disty1 < disty2)
            {
                Y1 += newBounds.StartY - oldBounds.StartY;
                if (Y1 < 0)
                {
                    Y1 = 0;
                }
                Y2 = Y1;
            }
            else
            {
                Y2 += (newBounds.StartY + newBounds.SizeY) - (oldBounds.StartY + oldBounds.SizeY);
                if (Y2 < 0)
                {
                    Y2 = newBounds.SizeY;
                }

                Y1 = Y2;
            }
        }

        private void AdjustVerticalScaleBarPosition(SubsetBounds oldBounds, SubsetBounds newBounds, double distx1, double distx2, double disty1, double disty2)
        {
            if (this.SelectedDistanceType == DistanceType.Relative)
            {
                this.AdjustVerticalScaleBarPositionWithRelativeDistance(oldBounds,newBounds,disty1,disty2);
            }
            else
            {
                this.AdjustVerticalScaleBarPositionWithAbsoluteDistance(oldBounds, newBounds, distx1, distx2,
                    disty1, disty2);
                this.AdjustMaximumAbsoluteOffsets(newBounds);
            }
        }

        private void AdjustVerticalScaleBarPositionWithRelativeDistance(SubsetBounds oldBounds, SubsetBounds newBounds,
            double disty1, double disty2)
        {
            // The x is scaled about the right border; the y anchoring mirrors the horizontal case,
            // using the y of the scaling centre.
            X1 = GetRelativeDistanceX(X1, oldBounds, newBounds);
            X2 = X1;

            // In case of a scale transform, we want to maintain distance from the center
            if (LastScaleTransformCenter.HasValue)
            {
                if (DoubleUtility.AreClose(LastScaleTransformCenter.Value.Y, Y1, 0.0001))
                {
                    Y1 = GetRelativeDistanceY(Y1, oldBounds, newBounds);
                    Y2 = Y1 + Length;
                }
                else
                {
                    Y2 = GetRelativeDistanceY(Y2, oldBounds, newBounds);
                    Y1 = Y2 - Length;
                }
            }
            else
            {
                Y1 = GetRelativeDistanceY(Y1, oldBounds, newBounds);
                Y2 = Y1 + Length;
            }
        }

        private void AdjustVerticalScaleBarPositionWithAbsoluteDistance(SubsetBounds oldBounds, SubsetBounds newBounds,
            double distx1, double distx2, double disty1, double disty2)
        {
            // Same nearest-border rule as the horizontal case, but without clamping at 0.
            if (distx1 < distx2)
            {
                X1 += newBounds.StartX - oldBounds.StartX;
                X2 = X1;
            }
            else
            {
                X2 += (newBounds.StartX + newBounds.SizeX) - (oldBounds.StartX + oldBounds.SizeX);
                X1 = X2;
            }

            if (disty1 < disty2)
            {
                Y1 += newBounds.StartY - oldBounds.StartY;
                Y2 = Y1 + Length;
            }
            else
            {
                Y2 += (newBounds.StartY + newBounds.SizeY) - (oldBounds.StartY + oldBounds.SizeY);
                Y1 = Y2 - Length;
            }
        }

        private double GetRelativeDistanceX(double oldX, SubsetBounds oldBounds, SubsetBounds newBounds)
        {
            return GetRelativeDistance(oldX, oldBounds.StartX + oldBounds.SizeX, oldBounds.SizeX, newBounds.StartX + newBounds.SizeX, newBounds.SizeX);
        }

        private double GetRelativeDistanceY(double oldY, SubsetBounds oldBounds, SubsetBounds newBounds)
        {
            return GetRelativeDistance(oldY, oldBounds.StartY + oldBounds.SizeY, oldBounds.SizeY, newBounds.StartY + newBounds.SizeY, newBounds.SizeY);
        }

        private double GetRelativeDistance(double oldPosition, double oldReferencePosition, double oldBoundSize, double newReferencePosition, double newBoundSize) 
        {
            // Scales the point's distance from the right or bottom edge by the size ratio: new =
            // newEdge - (oldEdge - old) * newSize / oldSize. Example: old span 0..1000, x 800 (200
            // from the edge), new span 0..500: 500 - 100 = 400, now 100 from the edge.
            return newBoundSize / oldBoundSize * (oldPosition - oldReferencePosition) + newReferencePosition;
        }

        private void ResetX2() 
        {
            // sign holds the whole signed length, not just plus or minus one: X2 lands length
            // pixels from X1 on the same side as before, and a zero-length bar counts as forward.
            // Example: X1 10, X2 4, length 20 gives X2 -10.
            double sign = X1 <= X2 ? this.length : -this.length;
            X2 = X1 + sign;
        }

        private void ResetY2() 
        {
            double sign = Y1 <= Y2 ? this.length : -this.length;
            Y2 = Y1 + sign;
        }

        private void SetTheDefaultPosition(Rect rect) 
        {
            // Placement from offsets only happens while SetDefaultPosition is true; callers that
            // need it regardless force the flag temporarily.
            if (!SetDefaultPosition) return;
            
            if (this.SelectedDistanceType == DistanceType.Relative)
            {
                SetPositionRelativeToSize(rect);
            }
            else
            {
                // The absolute branch ends in the virtual Set...WithPredefinedDistance methods,
                // which derived classes can override; relative placement is private.
                this.SetPositionWithPredefinedDistance(rect);
            }
        }

        private void SetPositionWithPredefinedDistance(Rect rect)
        {
            if (this.orientation == Orientation.Horizontal)
            {
                this.SetHorizontalPositionWithPredefinedDistance(rect);
            }
            else
            {
                this.SetVerticalPositionWithPredefinedDistance(rect);
            }
        }

        private void SetPositionRelativeToSize(Rect rect)
        {
            if (orientation == Orientation.Horizontal)
            {
                SetHorizontalPositionRelativeToSize(rect);
            }
            else
            {
                SetVerticalPositionRelativeToSize(rect);
            }
        }

        private void SetHorizontalPositionRelativeToSize(Rect rect)
        {
            // The bar is centred on the reference point with half its stored length on each side;
            // e.g. bounds 1000x800 at the origin with the default offsets 0.08 and 0.05 put the
            // centre at (920, 760).
            var halfSize = GetBoundsWidthCore() / 2.0;

            var referencePoint = new Point(
                CalculateRelativePosition(rect.Left, rect.Width, this.relativeOffsetX),
                CalculateRelativePosition(rect.Top, rect.Height, this.relativeOffsetY));
            X1 = referencePoint.X - halfSize;
            Y1 = referencePoint.Y;
            X2 = referencePoint.X + halfSize;
            Y2 = referencePoint.Y;
        }

        private void SetVerticalPositionRelativeToSize(Rect rect)
        {
            var halfSize = GetBoundsHeightCore() / 2.0;

            var referencePoint = new Point(
                CalculateRelativePosition(rect.Left, rect.Width, this.relativeOffsetX),
                CalculateRelativePosition(rect.Top, rect.Height, this.relativeOffsetY));
            X1 = referencePoint.X;
            Y1 = referencePoint.Y - halfSize;
            X2 = referencePoint.X;
            Y2 = referencePoint.Y + halfSize;
        }

        private double CalculateRelativePosition(double start, double size, double relativeOffset)
        {
            // Measured back from the far edge: offset 0 gives start + size, offset 1 gives start.
            return start + size - relativeOffset * size;
        }


        private void InitializeTypesOfDistanceItems()
        {
            this.typesOfDistance = new MetadataListItemCollection();
            // Each item pairs a DistanceType with a fixed key and a localized caption; Relative is
            // listed first.
            this.typesOfDistance.Add(new MetadataListItem(DistanceType.Relative, "Relative distance", ResourceStrings.ScaleBarGraphics_RelativeDistance));
            this.typesOfDistance.Add(new MetadataListItem(DistanceType.Absolute, "Absolute distance", ResourceStrings.ScaleBarGraphics_AbsoluteDistance));
        }

        #endregion

        #region Fields

        /// <summary>
        /// Option name that makes SetDefaults apply the black-on-white style.
        /// </summary>
        private const string HighContrastOptionName = "UseScalebarGraphicsStyleWithHighContrast";
        /// <summary>
        /// Pixel length along the bar's axis; usually written through Length, but SetLength and
        /// CopyGeometryFromCore write it directly.
        /// </summary>
        private double length;
        private Scaling scaling;
        private Orientation orientation;

        private SubsetBounds actualSubsetBounds;
        /// <summary>
        /// Minimum padding around line and label in GetGeometryCore, raised to twice the stroke
        /// thickness when that is larger.
        /// </summary>
        private double defaultBoundsWidthAddition = 1.0;
        private double defaultBoundsHeightAddition = 1.0;

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "ScaleBarGraphics";
        /// <summary>
        /// Null until IsUpdatedWithImageAccessor first reads the option.
        /// </summary>
        private bool? isUpdatedWithImageAccessor;
        private MetadataListItemCollection typesOfDistance;
        private DistanceType selectedDistanceType = DistanceType.Relative;
        private int maximumAbsoluteOffsetX = 0;
        private int maximumAbsoluteOffsetY = 0;

        /// <summary>
        /// Steps above the implicit 1.0 used by ComputeRoundedTickUnits; order matters on ties,
        /// since the first equal match is kept.
        /// </summary>
        private double[] tickSteps = { 2.0, 5.0, 10.0 };
        private const double MaxFontSize = 35791.0;

        /// <summary>
        /// Defaults used by LoadFromXmlCore when no absolute offsets are stored; they equal the
        /// initial offsets below.
        /// </summary>
        private int horizontalDistanceFromBorder = 200;
        private int verticalDistanceFromBorder = 100;
        private int absoluteOffsetX = 200;
        private int absoluteOffsetY = 100;

        /// <summary>
        /// Load defaults for the relative offsets, equal to the initial values: 8% of the width and
        /// 5% of the height back from the right and bottom borders.
        /// </summary>
        private double percentageOfWidth = 0.08;
        private double percentageOfHeight = 0.05;
        private double relativeOffsetX = 0.08;
        private double relativeOffsetY = 0.05;

        #endregion
    }
}
