using System;

namespace Zenlelio.Micro.Imaging.View
{
    /// <summary>
    /// Holds informations about the position of the last pointed at pixel within the viewer container.
    /// Is provided by the 'ScrollViewer'.
    /// </summary>
    public class PixelPositionInfo : BindableBase, ICloneable, IXPersistable
    {
        #region properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance has units.
        /// </summary>
        /// <value> <c>True</c> if this instance has units, otherwise <c>.</c>. </value>
        public bool IsScaled
        {
            get
            {
                if (scaling == null)
                {
                    return false;
                }

                // Scaling is read by the key "X", while ScaledX/ScaledY index with ImageDimension;
                // a pixel-unit X axis counts as unscaled.
                return !(scaling["X"] is PixelUnitItem);
            }
        }

        /// <summary>
        /// Gets the physical x-position of the scaled pointed at pixel.
        /// </summary>
        /// <value> The physical x-position of the scaled pointed at pixel. </value>
        public string ScaledX
        {
            get
            {
                // if we have a not-scaled image, hide the physical position -> format the textbox as empty string
                var result = string.Empty;
                if (scaling != null)
                {
                    // The scaling item is cloned so multiplying by the position never changes the
                    // shared scaling.
                    var scaledItem = scaling[ImageDimension.X].Clone();
                    // Physical position is unit value times pixel position, e.g. 0.5 µm per pixel
                    // at X = 40 gives 20 µm.
                    scaledItem.Value *= X;
                    result = scaledItem.Text;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the physical y-position of the scaled pointed at pixel.
        /// </summary>
        /// <value> The physical y-position of the scaled pointed at pixel. </value>
        public string ScaledY
        {
            get
            {
                // if we have a not-scaled image, hide the physical position -> format the textbox as empty string
                var result = string.Empty;
                if (scaling != null)
                {
                    var scaledItem = scaling[ImageDimension.Y].Clone();
                    scaledItem.Value *= Y;
                    result = scaledItem.Text;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the label information of the pointed at pixel, for example:
        /// "position, distance, ROI information" or "vector-data information".
        /// </summary>
        /// <value> The label information of the pointed at pixel. </value>
        public string InfoText
        {
            get
            {
                return infoText;
            }

            set
            {
                // Notification only on a real change keeps bindings from refreshing on repeated
                // equal text.
                if (infoText != value)
                {
                    infoText = value;

                    this.OnPropertyChanged("InfoText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the x-position of the pointed at pixel.
        /// </summary>
        /// <value> The x-position of the pointed at pixel. </value>
        public double X
        {
            get
            {
                return x;
            }

            set
            {
                if (x != value)
                {
                    x = value;

                    this.OnPropertyChanged("X");
                    // Scaled text depends on X, so bindings on ScaledX are refreshed too, but only
                    // when a scaling exists.
                    if (scaling != null)
                    {
                        this.OnPropertyChanged("ScaledX");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the y-position of the pointed at pixel.
        /// </summary>
        /// <value> The y-position of the pointed at pixel. </value>
        public double Y
        {
            get
            {
                return y;
            }

            set
            {
                var newY = value;
                if (y != newY)
                {
                    y = newY;

                    this.OnPropertyChanged("Y");
                    if (scaling != null)
                    {
                        this.OnPropertyChanged("ScaledY");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the colored pixel value or the processed value of the pointed at pixel, for example:
        /// "RGB, chromatic-value or segmentation information".
        /// </summary>
        /// <value> The pixel value of the pointed at pixel. </value>
        public object Pixel
        {
            get
            {
                return pixel;
            }
            
            set
            {
                // Unlike the other setters this raises a change even for an equal value.
                pixel = value;

                this.OnPropertyChanged("Pixel");
            }
        }

        /// <summary>
        /// Gets the scaling properties of the viewed image.
        /// </summary>
        /// <value> The scaling properties of the viewed image. </value>
        public Zenlelio.Micro.Document.Scaling Scaling
        {
            get
            {
                return scaling;
            }
            
            set
            {
                scaling = value;
                // Origin and direction are reset first so values from a previous scaling never
                // carry over when an axis has no entry.
                originX = originY = 0;
                directionX = directionY = 1;
                // A null scaling keeps the reset origin and direction on both axes.
                var x = scaling?["X"];
                if (x != null)
                {
                    originX = x.Origin;
                    // A zero direction is ignored and stays 1, which keeps SetX from collapsing
                    // every position to 0.
                    if (x.Direction != 0)
                    {
                        directionX = x.Direction;
                    }
                }
                
                var y = scaling?["Y"];
                if (y != null)
                {
                    originY = y.Origin;
                    // Bounds must be set before Scaling for this correction to apply; setting
                    // Bounds later does not recompute originY.
                    if (bounds != null)
                    {
                        if (originY != 0)
                        {
                            // Only a nonzero Y origin is shifted, by one when SizeY is even: SizeY
                            // 512 adds 1, SizeY 511 adds 0.
                            originY += (bounds.SizeY + 1) % 2; // If SizeY is odd, +1 else +0
                        }
                    }
                
                    if (y.Direction != 0)
                    {
                        directionY = y.Direction;
                    }
                }
                
                // All derived properties are announced since origin, direction and units may all
                // have changed.
                this.OnPropertyChanged("Scaling");
                this.OnPropertyChanged("ScaledX");
                this.OnPropertyChanged("ScaledY");
                this.OnPropertyChanged("IsScaled");
            }
        }

        /// <summary>
        /// Gets or sets the subset bounds.
        /// </summary>
        public SubsetBounds Bounds
        {
            get
            {
                return bounds;
            }

            set
            {
                bounds = value;
            }
        }

        /// <summary>
        /// Gets or sets the document key.
        /// </summary>
        public String DocumentKey
        {
            get
            {
                return documentKey;
            }

            set
            {
                // The key can be set only once; later assignments are ignored so the source of the
                // info stays fixed.
                if (this.documentKey == null)
                {
                    this.documentKey = value;
                }
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Sets the X value of PixelPositionInfo from a raw value.
        /// </summary>
        /// <param name="rawX">The raw X value.</param>
        public void SetX(double rawX)
        {
            // Integer value must equals the center of one pixel which is achieved with 0.5 offset to the origin and 1.0 unit per pixel.
            var x = (rawX - this.originX) * this.directionX;
            // Assigning through the property raises X and ScaledX change notifications.
            this.X = x;
        }

        /// <summary>
        /// Sets the Y value of PixelPositionInfo from a raw value.
        /// </summary>
        /// <param name="rawY">The raw Y value.</param>
        public void SetY(double rawY)
        {
            // Integer value must equals the center of one pixel which is achieved with 0.5 offset to the origin and 1.0 unit per pixel.
            var y = (rawY - this.originY) * this.directionY;
            this.Y = y;
        }

        /// <summary>
        /// Deep clones this instance.
        /// </summary>
        public object Clone()
        {
            var clone = new PixelPositionInfo();
            // Fields are copied directly so the clone raises no change notifications.
            clone.x = x;
            clone.y = y;

            // Assumption: Pixel is either a string or a PixelInfoGroup.
            if (pixel is string)
            {
                clone.pixel = this.Pixel;
            }
            else if (pixel is PixelInfoGroup)
            {
                // Pixel values other than a string or PixelInfoGroup are not copied and stay null
                // in the clone.
                clone.pixel = (pixel as PixelInfoGroup).Clone();
            }

            if (scaling != null)
            {
                clone.scaling = scaling.Clone();
            }

            clone.infoText = infoText;

            // Positioning parameter.
            clone.originX = originX;
            clone.originY = originY;
            clone.directionX = directionX;
            clone.directionY = directionY;
            clone.bounds = bounds?.Clone();
            clone.documentKey = documentKey;
            return clone;
        }

        /// <summary>
        /// Load the content of this instance from the specified xml element.
        /// </summary>
        /// <param name="st">The xml element.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Fields are assigned directly, so loading raises no change notifications; bindings
            // must refresh by other means.
            x = st.GetAttributeValue("x", 0d);
            y = st.GetAttributeValue("y", 0d);

            // Positioning parameter.
            this.directionX = st.GetAttributeValue("directionX", 1d);
            this.directionY = st.GetAttributeValue("directionY", 1d);
            // Loading bypasses the set-once rule of DocumentKey and overwrites the key.
            this.documentKey = st.GetAttributeValue("documentKey", string.Empty);

            this.infoText = st.GetAttributeValue("infoText", string.Empty);

            this.originX = st.GetAttributeValue("originX", 0d);
            this.originY = st.GetAttributeValue("originY", 0d);

            // Bounds and Scaling are always recreated here, so after loading they are never null
            // even if the elements are missing.
            this.bounds = new SubsetBounds();
            this.bounds.LoadFromXml(st.GetElement("Bounds"));

            this.scaling = new Zenlelio.Micro.Document.Scaling();
            this.scaling.LoadFromXml(st.GetElement("Scaling"));

            // Pixel always loads as a string, so a PixelInfoGroup saved before comes back only as
            // text if at all.
            this.pixel = st.GetElementValue("Pixel", string.Empty);
        }

        /// <summary>
        /// Save this instance in the element of the given file location.
        /// </summary>
        /// <param name="st">The xml element.</param>
        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("x", x);
            st.SetAttributeValue("y", y);

            // Positioning parameter.
            st.SetAttributeValue("directionX", this.directionX);
            st.SetAttributeValue("directionY", this.directionY);
            st.SetAttributeValue("documentKey", this.documentKey);

            st.SetAttributeValue("infoText", infoText);

            st.SetAttributeValue("originX", originX);
            st.SetAttributeValue("originY", originY);

            // Bounds and scaling are dereferenced without checks, so saving requires both to be
            // set.
            bounds.SaveToXml(st.AddElement("Bounds"));
            scaling.SaveToXml(st.AddElement("Scaling"));

            // We store always as a string.
            if (pixel is string)
            {
                // Non-string pixel values are not written, so they are lost on a save and reload.
                st.SetElementValue("Pixel", pixel);
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var buffer = new System.Text.StringBuilder();
            buffer.Append(this.GetType().Name);
            buffer.Append(" { ");
            buffer.Append("X = ").Append(this.X);
            buffer.Append(", Y = ").Append(this.Y);
            buffer.Append(", Pixel = ");
            buffer.Append(this.Pixel);
            buffer.Append(" }");
            return buffer.ToString();
        }
        #endregion

        #region fields

        #region framework properties

        /// <summary>
        /// Last pointed at x-position.
        /// </summary>
        private double x;

        /// <summary>
        /// Last pointed at y-position.
        /// </summary>
        private double y;

        /// <summary>
        /// Colored pixel value or the processed value of the pointed at pixel, for example:
        /// "RGB, chromatic-value or segmentation information".
        /// </summary>
        private object pixel;

        /// <summary>
        /// Scaling properties of the viewed image.
        /// </summary>
        private Zenlelio.Micro.Document.Scaling scaling;

        /// <summary>
        /// Label information of the pointed at pixel, for example:
        /// "Position and distance information", "Text information" or "Connected component information"
        /// </summary>
        private string infoText;

        /// <summary>
        /// Positioning parameter only used on backend side for conversion.
        /// </summary>
        private double originX;

        /// <summary>
        /// Positioning parameter only used on backend side for conversion.
        /// </summary>
        private double originY;

        /// <summary>
        /// Positioning parameter only used on backend side for conversion.
        /// </summary>
        private double directionX = 1;

        /// <summary>
        /// Positioning parameter only used on backend side for conversion.
        /// </summary>
        private double directionY = 1;

        /// <summary>
        /// The bounds of the size of the image for which the PixelPositionInfo is necessary.
        /// </summary>
        private SubsetBounds bounds;

        /// <summary>
        /// The document key to detect the source of the PPI.
        /// </summary>
        private string documentKey;
        #endregion
        #endregion
    }
}
