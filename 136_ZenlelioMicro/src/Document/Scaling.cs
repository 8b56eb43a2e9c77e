namespace Zenlelio.Micro.Document
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Windows;

    using Microsoft.Extensions.Logging;

    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Imaging;
    using Zenlelio.Micro.Imaging.Resources;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Win32.Storage;

    /// <summary>
    /// Defines a scaling document.
    /// </summary>
    public class Scaling : DocumentBase, IOleSerializable, IGetPersistenceGuid, IXPersistable, ICloneable
    {
        /// <summary>
        /// The extension of the scaling document.
        /// </summary>
        public static readonly string Extension = ".czsc";

        private static readonly ILogger Log = new Logger(typeof(Scaling));

        private double optovarMagnification = double.NaN;
        private double reflectorMagnification = double.NaN;
        private double cameraAdapterMagnification = double.NaN;
        private string objective;
        private string objectiveName;
        private string optovar;
        private string reflector;
        private string cameraName;
        private string cameraAdapter;
        private Size cameraPixelDistance;
        private UnitItemCollection items = new UnitItemCollection();
        private string microscopeName;
        private DateTime creationDateTime;
        private double rotation;
        private ScalingType type = ScalingType.Measured;
        private bool publicScaling;

        /// <summary>
        /// Initializes a new instance of the <see cref="Zenlelio.Micro.Document.Scaling"/> class.
        /// </summary>
        public Scaling()
            : base("Scaling")
        {
            this.creationDateTime = DateTime.UtcNow;

            this.DefaultExtension = Extension;
        }

        /// <summary>
        /// Gets the collection of unit items.
        /// </summary>
        public UnitItemCollection Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// Gets the objective.
        /// </summary>
        /// <value>The objective.</value>
        public string ObjectiveText
        {
            get
            {
                // The objective name takes priority; the objective is shown only when the name is
                // null or empty.
                return string.IsNullOrEmpty(this.objectiveName) ? this.objective : this.objectiveName;
            }
        }

        /// <summary>
        /// Gets the optovar;.
        /// </summary>
        /// <value>The optovar.</value>
        public string OptovarText
        {
            get
            {
                if (double.IsNaN(this.optovarMagnification))
                    return string.Empty;
                else
                    return string.Format(CultureInfo.InvariantCulture, "{0:F2} x", this.OptovarMagnification);
            }
        }

        /// <summary>
        /// Gets the reflector magnification.
        /// </summary>
        /// <value>The reflector magnification.</value>
        public string ReflectorMagnificationText
        {
            get
            {
                if (double.IsNaN(this.reflectorMagnification))
                    return string.Empty;
                else
                    return string.Format(CultureInfo.InvariantCulture, "{0} x", this.ReflectorMagnification);
            }
        }

        /// <summary>
        /// Gets the camera adapter magnification.
        /// </summary>
        /// <value>The camera adapter magnification.</value>
        public string CameraAdapterMagnificationText
        {
            get
            {
                if (double.IsNaN(this.cameraAdapterMagnification))
                    return string.Empty;
                else
                    return string.Format(CultureInfo.InvariantCulture, "{0} x", this.CameraAdapterMagnification);
            }
        }

        /// <summary>
        /// Gets whether of not the camera pixel distance is valid.
        /// </summary>
        public bool HasValidCameraPixelDistance
        {
            get
            {
                return 
                    (this.cameraPixelDistance.Width > 0) && 
                    (this.cameraPixelDistance.Height > 0) && 
                    !double.IsNaN(this.cameraPixelDistance.Width) && 
                    !double.IsNaN(this.cameraPixelDistance.Height) && 
                    !double.IsInfinity(this.cameraPixelDistance.Width) && 
                    !double.IsInfinity(this.cameraPixelDistance.Height);
            }
        }

        /// <summary>
        /// Gets the camera pixel distance.
        /// </summary>
        public string CameraPixelDistanceText
        {
            get
            {
                // NaN, Infinity, -Infinity or zero
                string tempResult = string.Empty;
                // The text stays empty for NaN or zero sizes, in step with the getter of
                // CameraPixelDistance.
                if (!double.IsNaN(this.cameraPixelDistance.Width) && 
                    !double.IsNaN(this.cameraPixelDistance.Height) && 
                    this.cameraPixelDistance.Width != 0 && 
                    this.cameraPixelDistance.Height != 0)
                {
                    tempResult = string.Format(CultureInfo.InvariantCulture, "{0}  µm x", this.CameraPixelDistance.Width) + 
                        string.Format(CultureInfo.InvariantCulture, " {0}  µm", this.CameraPixelDistance.Height);
                }

                return tempResult;
            }
        }

        /// <summary>
        /// Gets the pixel distance in x direction (always from 0 to x).
        /// </summary>
        /// <value>The pixel distance for the x coordinate.</value>
        public DistanceUnitItem PixelDistanceX
        {
            [return: NotNull]
            get
            {
                return this.GetDistanceUnitItem(ImageDimension.X);
            }
        }

        /// <summary>
        /// Gets the pixel distance in y direction (always from 0 to y).
        /// </summary>
        /// <value>The pixel distance for the y coordinate.</value>
        public DistanceUnitItem PixelDistanceY
        {
            [return: NotNull]
            get
            {
                return this.GetDistanceUnitItem(ImageDimension.Y);
            }
        }

        /// <summary>
        /// Gets the pixel distance in z direction (always from 0 to z).
        /// </summary>
        /// <value>The pixel distance for the z coordinate.</value>
        public DistanceUnitItem PixelDistanceZ
        {
            [return: NotNull]
            get
            {
                return this.GetDistanceUnitItem(ImageDimension.Z);
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The scaling type.</value>
        public ScalingType Type 
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this scaling is public or internal.
        /// </summary>
        public bool PublicScaling
        {
            get
            {
                // For a document that has a file, the answer comes from the folder, not from the
                // stored flag: it is public when the file lies under the common application data
                // folder.
                if (this.FileInfo != null)
                {
                    var env = ApplicationServiceProvider.Instance.TryGetService<IEnvironmentService>();
                    if (env != null)
                    {
                        // The comparison is an ordinal-or-culture StartsWith on the raw path, with
                        // no trailing separator, so a folder whose name only begins with the same
                        // text also matches.
                        return Path.GetDirectoryName(this.FileName).StartsWith(
                            env.GetFolderPath(SpecialFolder.CommonApplicationData));
                    }
                }

                // Without a file or without an environment service the stored flag is returned, so
                // a value set here shows only for unsaved documents.
                return this.publicScaling;
            }

            set
            {
                this.publicScaling = value;
            }
        }

        /// <summary>
        /// Gets or sets the objective.
        /// </summary>
        /// <value>The objective.</value>
        public string Objective
        {
            get
            {
                return this.objective;
            }

            set
            {
                if (this.objective != value)
                {
                    this.objective = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the objective name.
        /// </summary>
        /// <value>The objective name.</value>
        public string ObjectiveName
        {
            get
            {
                return this.objectiveName;
            }

            set
            {
                if (this.objectiveName != value)
                {
                    this.objectiveName = value;

                    // Both notifications are raised because ObjectiveText depends on the name.
                    this.OnPropertyChanged("Objective");
                    this.OnPropertyChanged("ObjectiveText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the optovar.
        /// </summary>
        /// <value>The optovar.</value>
        public string Optovar
        {
            get
            {
                return this.optovar;
            }

            set
            {
                if (this.optovar != value)
                {
                    this.optovar = value;
                    this.OnPropertyChanged("Optovar");
                }
            }
        }

        /// <summary>
        /// Gets or sets the optovar magnification.
        /// </summary>
        /// <value>The optovar magnification.</value>
        public double OptovarMagnification
        {
            get
            {
                // A NaN field means the magnification was never set; the getter reports 1 so
                // callers can multiply by it, while the Text property reports an empty string.
                if (double.IsNaN(this.optovarMagnification))
                    return 1;
                else
                    return this.optovarMagnification;
            }

            set
            {
                // Assigning NaN always raises the change events again, since NaN never equals
                // itself.
                if (this.optovarMagnification != value)
                {
                    this.optovarMagnification = value;

                    this.OnPropertyChanged("OptovarMagnification");
                    this.OnPropertyChanged("OptovarText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the reflector.
        /// </summary>
        /// <value>The reflector.</value>
        public string Reflector
        {
            get
            {
                return this.reflector;
            }

            set
            {
                if (this.reflector != value)
                {
                    this.reflector = value;
                    this.OnPropertyChanged("Reflector");
                }
            }
        }

        /// <summary>
        /// Gets or sets the reflector magnification.
        /// </summary>
        /// <value>The reflector magnification.</value>
        public double ReflectorMagnification
        {
            get
            {
                if (double.IsNaN(this.reflectorMagnification))
                    return 1;
                else
                    return this.reflectorMagnification;
            }

            set
            {
                if (this.reflectorMagnification != value)
                {
                    this.reflectorMagnification = value;

                    this.OnPropertyChanged("ReflectorMagnification");
                    this.OnPropertyChanged("ReflectorMagnificationText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the camera.
        /// </summary>
        /// <value>The name of the camera.</value>
        public string CameraName
        {
            get
            {
                return this.cameraName;
            }

            set
            {
                if (this.cameraName != value)
                {
                    this.cameraName = value;
                    this.OnPropertyChanged("CameraName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the camera adapter.
        /// </summary>
        /// <value>The camera adapter.</value>
        public string CameraAdapter
        {
            get
            {
                return this.cameraAdapter;
            }

            set
            {
                if (this.cameraAdapter != value)
                {
                    this.cameraAdapter = value;
                    this.OnPropertyChanged("CameraAdapter");
                }
            }
        }

        /// <summary>
        /// Gets or sets the camera adapter magnification.
        /// </summary>
        /// <value>The camera adapter magnification.</value>
        public double CameraAdapterMagnification
        {
            get
            {
                if (double.IsNaN(this.cameraAdapterMagnification))
                    return 1;
                else
                    return this.cameraAdapterMagnification;
            }

            set
            {
                if (this.cameraAdapterMagnification != value)
                {
                    this.cameraAdapterMagnification = value;

                    this.OnPropertyChanged("CameraAdapterMagnification");
                    this.OnPropertyChanged("CameraAdapterMagnificationText");
                }
            }
        }

        /// <summary>
        /// Gets the camera pixel distance.
        /// </summary>
        public Size CameraPixelDistance
        {
            get
            {
                // NaN, Infinity, -Infinity or zero replaced by 1
                if (double.IsNaN(this.cameraPixelDistance.Width) || 
                    double.IsNaN(this.cameraPixelDistance.Height) || 
                    this.cameraPixelDistance.Width == 0 || 
                    this.cameraPixelDistance.Height == 0)
                {
                    return new Size(1, 1);
                }

                return this.cameraPixelDistance;
            }

            set
            {
                // The raw field is compared, not the substituted 1 x 1 the getter reports.
                if (this.cameraPixelDistance != value)
                {
                    this.cameraPixelDistance = value;
                    this.OnPropertyChanged("CameraPixelDistance");
                    this.OnPropertyChanged("CameraPixelDistanceText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the microscope configuration name.
        /// </summary>
        /// <value>A name of a microscope configuration.</value>
        public string MicroscopeName
        {
            get
            {
                return this.microscopeName;
            }

            set
            {
                this.microscopeName = value;
            }
        }

        /// <summary>
        /// Gets or sets the creation date and time.
        /// </summary>
        /// <value>The creation date and time.</value>
        public DateTime CreationDateTime
        {
            get
            {
                return this.creationDateTime;
            }

            set
            {
                this.creationDateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>The rotation.</value>
        public double Rotation
        {
            get
            {
                return this.rotation;
            }

            set
            {
                this.rotation = value;
            }
        }

        /// <summary>
        /// Gets or sets the unit item for the specified index in this collection.
        /// </summary>
        /// <value>
        /// The unit item with the specified index in this collection. If no unit item exists for the specified index then a never null value is
        /// returned below. In this case the value is a pixel unit item.
        /// </value>
        /// <param name="index">The name of the unit item to published.</param>
        public UnitItem this[string index]
        {
            get
            {
                // The getter runs with write access because a lookup for a missing index adds a
                // new pixel item to the collection.
                return Items.PerformAction(delegate()
                {
                    if (this.Items.Contains(index))
                    {
                        UnitItem item = this.Items[index];
                        // A zero value counts as unset; a new pixel item is returned without being
                        // added, while the zero item stays in the collection.
                        if (item.Value == 0)
                        {
                            // if no dimension scaling is set, return a default one
                            return new PixelUnitItem();
                        }

                        return item;
                    }

                    // If item not found, an empty parameter instance is added.
                    PixelUnitItem unit = new PixelUnitItem() { Id = index };
                    this.Items.Add(unit);
                    return unit;
                }, Access.Write);
            }

            set
            {
                Items.PerformAction(delegate()
                {
                    // Any item with the same index is removed first, so each index occurs at most
                    // once in the collection.
                    if (this.Items.Contains(index))
                    {
                        this.Items.Remove(index);
                    }

                    // The Id of the passed item is overwritten with the index, so the caller's
                    // object is changed and added as it is.
                    value.Id = index;
                    this.Items.Add(value);
                }, Access.Write);

                this.SetModified();
            }
        }

        /// <summary>
        /// Gets or sets the unit item for the specified dimension in this collection.
        /// </summary>
        /// <value>
        /// The unit item with the specified index in this collection. If no unit item exists for the specified index then a never null value is
        /// returned below. In this case the value is a pixel unit item.
        /// </value>
        /// <param name="index">The dimension to publish the unit item for.</param>
        public UnitItem this[ImageDimension index]
        {
            get
            {
                return this[index.ToString()];
            }

            set
            {
                this[index.ToString()] = value;
            }
        }

        /// <summary>
        /// Gets a 'virtual' <see cref="UnitItem"/> for a certain dimension,
        /// to make the old unit items in zi6 compatible with the system's new ones.
        /// </summary>
        /// <param name="scalingType">The unit type from the ZIPL.</param>
        /// <param name="factor">The base scaling factor.</param>
        /// <returns>The unit item, or <c>null</c> when no unit item for the specified zi6 scaling value.
        /// In this case you should use <see cref="PixelUnitItem"/>.</returns>
        public static UnitItem UnitItemFromZiScaling(int scalingType, double factor)
        {
            // The legacy unit code is mapped to a meters-per-unit factor; the incoming value is
            // then multiplied by it, e.g. 0.5 with Millimeter gives 0.5 * 1e-3 = 0.0005 m per
            // pixel.
            ZiplScalingType unitType = (ZiplScalingType)scalingType;
            double ziScaling = factor;
            // The factor is reset to 1 so that unit codes without their own case, and Second, pass
            // the value through unchanged as meters.
            factor = 1;
            string overrideUnit = null;
            switch (unitType)
            {
                case ZiplScalingType.Pixel:
                    // Pixel is the only code that yields a PixelUnitItem; every other code, known
                    // or not, yields a DistanceUnitItem.
                    return new PixelUnitItem();
                case ZiplScalingType.Gigameter:
                    factor = 1e9;
                    break;
                case ZiplScalingType.Megameter:
                    factor = 1e6;
                    break;
                case ZiplScalingType.Kilometer:
                    factor = 1e3;
                    break;
                case ZiplScalingType.Hectometer:
                    factor = 1e2;
                    break;
                case ZiplScalingType.Decameter:
                    factor = 1e1;
                    break;
                case ZiplScalingType.Meter:
                    factor = 1;
                    overrideUnit = "m";
                    break;
                case ZiplScalingType.Decimeter:
                    factor = 1e-1;
                    break;
                case ZiplScalingType.Centimeter:
                    factor = 1e-2;
                    break;
                case ZiplScalingType.Millimeter:
                    factor = 1e-3;
                    overrideUnit = "mm";
                    break;
                case ZiplScalingType.Micrometer:
                    factor = 1e-6;
                    overrideUnit = "µm";
                    break;
                case ZiplScalingType.Mil:
                    // One mil is a thousandth of an inch: 25.4 µm, so 2 mil gives 2 * 25.4e-6 =
                    // 5.08e-5 m.
                    factor = 25.4 * 1e-6;
                    overrideUnit = "mil";
                    break;
                case ZiplScalingType.Nanometer:
                    factor = 1e-9;
                    overrideUnit = "nm";
                    break;
                case ZiplScalingType.Inch:
                    factor = 25.4 * 1e-3;
                    overrideUnit = "in";
                    break;
                // Second has no case of its own in the factor table, so its value is stored as a
                // distance in meters, not as a time span.
                case ZiplScalingType.Second:
                    break;
            }

            // Only the units that set overrideUnit keep a fixed display unit; for the others
            // DefaultUnitFormat is set to null.
            DistanceUnitItem item = DistanceUnitItem.FromMeters(ziScaling * factor);
            item.DefaultUnitFormat = overrideUnit;
            return item;
        }

        /// <summary>
        /// Trims the <see cref="Extension"/> from the extension of the specified file name.
        /// </summary>
        /// <param name="name">A file path name, maybe including the extension.</param>
        /// <returns>The specified file name but never with the extension <see cref="Extension"/>.</returns>
        public static string TrimExtension(string name)
        {
            if (!string.IsNullOrEmpty(name) && 
                name.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
            {
                // The match ignores case, so "a.CZSC" is trimmed to "a"; only a single trailing
                // extension is removed.
                return name.Substring(0, name.Length - Extension.Length);
            }

            return name;
        }

        /// <summary>
        /// Logs the debug information.
        /// </summary>
        /// <param name="scaling">The scaling to log.</param>
        /// <param name="prefixString">A prefix string.</param>
        /// <param name="verbose">if set to <c>true</c> [verbose].</param>
        public static void LogDebugInfo(Scaling scaling, string prefixString, int verbose = 0)
        {
            LogDebugInfo(Log, scaling, prefixString, verbose);
        }

        /// <summary>
        /// Logs the debug information.
        /// </summary>
        /// <param name="logger">The logger to use.</param>
        /// <param name="scaling">The scaling to log.</param>
        /// <param name="prefixString">A prefix string.</param>
        /// <param name="verbose">if set to <c>true</c> [verbose].</param>
        /// <param name="logAsTrace">Whether to use the <see cref="LogLevel.Trace"/>
        /// instead of the <see cref="LogLevel.Debug"/> level.</param>
        public static void LogDebugInfo(
            ILogger logger, Scaling scaling, string prefixString, int verbose = 0, bool logAsTrace = false)
        {
            if (logger != null)
            {
                if (logAsTrace)
                {
                    // The text is built only when the level is enabled, so disabled logging costs
                    // no formatting.
                    if (logger.IsTraceEnabled())
                    {
                        string text = CreateDebugInfo(scaling, prefixString, verbose);
                        logger.TraceFormat("{0}", text);
                    }

                    return;
                }

                if (logger.IsDebugEnabled())
                {
                    string text = CreateDebugInfo(scaling, prefixString, verbose);
                    logger.DebugFormat("{0}", text);
                }
            }
        }

        /// <summary>
        /// Creates the debug information for the given scaling.
        /// </summary>
        /// <param name="scaling">The scaling to log.</param>
        /// <param name="prefixString">A prefix string.</param>
        /// <param name="verbose">if set to <c>true</c> [verbose].</param>
        /// <returns>A string containing all valid scaling information.</returns>
        public static string CreateDebugInfo(Scaling scaling, string prefixString, int verbose = 0)
        {
            // The dimension is tested first, since the indexer would otherwise add a pixel item to
            // the scaling while it is only being logged.
            UnitItem GetItemSave(ImageDimension dim) { return scaling.HasScalingForDimension(dim) ? scaling[dim] : null; }

            var sb = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(prefixString))
            {
                sb.Append(prefixString);
            }

            if (scaling == null)
            {
                sb.Append("[null]");
                return sb.ToString();
            }

            try
            {
                string name = scaling.Name;
                // Any exception from ToString or the formatting below is caught and written into
                // the text instead of being thrown from a logging call.
                string text = scaling.ToString(); // uses ToString!
                UnitItem x = GetItemSave(ImageDimension.X);
                UnitItem y = GetItemSave(ImageDimension.Y);
                UnitItem z = GetItemSave(ImageDimension.Z);
                string strX = string.Empty;
                string strY = string.Empty;
                string strZ = string.Empty;

                sb.Append(" Scaling{");
                sb.Append("Name='" + (name != null ? name : "null") + "' ");
                sb.Append("[" + text + "], ");
                if (x != null)
                {
                    strX = x.FormattedValue.Text;
                    sb.Append("X=" + strX + ", ");
                }

                if (y != null)
                {
                    strY = y.FormattedValue.Text;
                    sb.Append("Y=" + strY + ", ");
                }

                if (z != null)
                {
                    strZ = z.FormattedValue.Text;
                    sb.Append("Z=" + strZ + ", ");
                }

                sb.Append('}');
            }
            catch (Exception ex)
            {
                sb.Append(" [exception: '" + ex.ToString() + "']");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Determines whether this instance has scaling for the specified dimension.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <returns>True if the scaling has a valid setting for the specified dimension, false otherwise.</returns>
        public bool HasScalingForDimension(ImageDimension dimension)
        {
            return this.HasScalingForDimension(dimension.ToString());
        }

        /// <summary>
        /// Determines whether this instance has scaling for the specified dimension.
        /// </summary>
        /// <param name="index">The dimension.</param>
        /// <returns>True if the scaling has a valid setting for the specified dimension, false otherwise.</returns>
        public bool HasScalingForDimension(string index)
        {
            // Only presence is checked; an item with value zero still counts, although the indexer
            // returns a pixel item for it.
            return this.Items != null && this.Items.Contains(index);
        }

        /// <summary>
        /// Test of origin and target scalings are similar in hardware setup.
        /// </summary>
        /// <param name="scaling">The scaling for evaluation.</param>
        /// <returns>True if the hardware configurations are the same, false otherwise.</returns>
        public bool EqualsHardware(Scaling scaling)
        {
            if (this.CameraName == scaling.CameraName &&
                this.Objective == scaling.Objective &&
                Math.Abs(this.OptovarMagnification - scaling.OptovarMagnification) < double.Epsilon &&
                Math.Abs(this.ReflectorMagnification - scaling.ReflectorMagnification) < double.Epsilon &&
                Math.Abs(this.CameraAdapterMagnification - scaling.CameraAdapterMagnification) < double.Epsilon)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a new <see cref="Scaling"/> instance based on this instance.
        /// </summary>
        /// <returns>The copy of this instance.</returns>
        public Scaling Clone()
        {
            // The copy gets a new creation time and the microscope name is not copied.
            Scaling scaling = new Scaling();

            // Copying the items.
            if (this.items != null)
            {
                // The collection is cloned so the copy does not share items with this instance.
                scaling.items = this.Items.Clone();
            }

            // Copy all other items.
            scaling.publicScaling = this.PublicScaling;
            scaling.Objective = this.objective;
            scaling.ObjectiveName = this.objectiveName;
            scaling.Optovar = this.optovar;
            // The raw fields are copied, NaN included, so an unset magnification stays unset in
            // the copy rather than becoming 1.
            scaling.OptovarMagnification = this.optovarMagnification;
            scaling.Reflector = this.reflector;
            scaling.ReflectorMagnification = this.reflectorMagnification;
            scaling.CameraAdapter = this.cameraAdapter;
            scaling.CameraAdapterMagnification = this.cameraAdapterMagnification;
            scaling.CameraName = this.cameraName;
            scaling.CameraPixelDistance = new Size(this.cameraPixelDistance.Width, this.cameraPixelDistance.Height);
            scaling.Rotation = this.rotation;
            scaling.Type = this.type;
            return scaling;
        }

        /// <summary>
        /// Tests if the other instance contains the same items.
        /// </summary>
        /// <param name="other">Another instance of <see cref="Scaling"/>.</param>
        /// <returns>True if the instances are equal, false otherwise.</returns>
        public bool Matches(Scaling other)
        {
            if (other == null)
            {
                return false;
            }

            // Test of the items.
            if ((this.items != null) && (other.Items == null) ||
                ((this.items == null) && (other.Items != null)) ||
                (this.items.Count != other.Items.Count))
            {
                return false;
            }

            int i;
            // Items are compared by position, so equal sets in a different order do not match.
            for (i = 0; i < this.items.Count; i++)
            {
                UnitItem thisItem = this.items[i];
                UnitItem otherItem = other.Items[i];
                if (thisItem.IsReciprocal != otherItem.IsReciprocal ||
                    thisItem.Direction != otherItem.Direction ||
                    thisItem.Id != otherItem.Id ||
                    thisItem.Unit != otherItem.Unit || 
                    !DoubleUtility.AreClose(thisItem.Value, otherItem.Value))
                {
                    return false;
                }
            }

            // Test all other items.
            if (this.PublicScaling != other.PublicScaling ||
                this.Objective != other.Objective ||
                this.ObjectiveName != other.ObjectiveName ||
                this.ObjectiveText != other.ObjectiveText ||
                this.Optovar != other.Optovar ||
                this.Reflector != other.Reflector ||
                !DoubleUtility.AreClose(this.ReflectorMagnification, other.ReflectorMagnification) ||
                this.CameraAdapter != other.CameraAdapter ||
                !DoubleUtility.AreClose(this.CameraAdapterMagnification, other.CameraAdapterMagnification) ||
                this.CameraName != other.CameraName ||
                this.CameraPixelDistance != other.CameraPixelDistance ||
                !DoubleUtility.AreClose(this.Rotation, other.Rotation) ||
                this.Type != other.Type)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the data of the current instance from the specified <see cref="OleStream"/>.
        /// </summary>
        /// <param name="oleStream">
        /// The <see cref="OleStream"/> from which to read.
        /// </param>
        /// <param name="parentStorage">
        /// The <see cref="OleStorage"/> that contains the specified <paramref name="oleStream"/>.
        /// </param>
        public void ReadFromOleStream(OleStream oleStream, OleStorage parentStorage)
        {
            // The items are cleared first so that the three dimensions read below replace, and do
            // not add to, the ones already held.
            this.items.Clear();

            // The token order read here must match WriteToOleStreamV2Data exactly: version, name,
            // an integer, then per dimension a value, a unit code, a name and two doubles, then a
            // 16-value matrix.
            int version = oleStream.ReadIntegerToken();
            oleStream.ReadStringToken();
            oleStream.ReadIntegerToken();

            // Read scaling info for all 3 space dimensions
            for (int i = 0; i < 3; i++)
            {
                // A failed cast skips just this dimension, so that X, Y or Z can be absent from
                // the items after loading; the later steps test Contains before touching a
                // dimension.
                try
                {
                    double val = oleStream.ReadR8Token();           // scalingX
                    int valScalingtype = oleStream.ReadIntegerToken(); // scalingTypeX
                    ZiplScalingType unitType = (ZiplScalingType)valScalingtype;
                    // The unit code is passed through as an int, so unknown codes reach the
                    // default branch of UnitItemFromZiScaling and are read as meters.
                    UnitItem unit = UnitItemFromZiScaling((int)unitType, val);
                    ImageDimension id = ImageDimension.X;
                    if (i == 1)
                    {
                        id = ImageDimension.Y;
                    }
                    else if (i == 2)
                    {
                        id = ImageDimension.Z;
                    }

                    unit.Id = id.ToString();
                    this.Items.Add(unit);

                    oleStream.ReadStringToken(); // name
                    oleStream.ReadR8Token();    // march factor
                    oleStream.ReadR8Token();    // interval changed threshhold
                }
                catch (InvalidCastException)
                {
                    Log.Warn("InvalidCast (Tag may be skipped)");
                }
            }

            // Read Translation and Rotation Matrix
            double[] matrix = new double[16];
            for (int i = 0; i < 16; i++)
            {
                try
                {
                    matrix[i] = oleStream.ReadR8Token();
                }
                catch (InvalidCastException)
                {
                    Log.Debug("InvalidCast (Tag may be skipped)");
                }
            }
            
            // The version thresholds gate optional trailing fields: from 536875011 the reciprocal
            // flags are read, and from 536875012 the directions and origins as well; older streams
            // end after the matrix.
            if (version >= 536875009)
            {
                try
                {
                    if (version >= 536875011)
                    {
                        // A class id sits before the reciprocal flags only in this exact version,
                        // so it has to be consumed here to keep the following tokens aligned.
                        if (version == 536875011)
                        {
                            oleStream.ReadCLSID();
                        }

                        bool isReciprocalX = oleStream.ReadIntegerToken() != 0;
                        bool isReciprocalY = oleStream.ReadIntegerToken() != 0;
                        bool isReciprocalZ = oleStream.ReadIntegerToken() != 0;
                        // The flags are applied by dimension name, so a dimension that failed to
                        // load above is skipped here.
                        this.UpdateUnitItem("X", isReciprocalX);
                        this.UpdateUnitItem("Y", isReciprocalY);
                        this.UpdateUnitItem("Z", isReciprocalZ);
                        if (version >= 536875012)
                        {
                            int directionX = oleStream.ReadIntegerToken();
                            int directionY = oleStream.ReadIntegerToken();
                            int directionZ = oleStream.ReadIntegerToken();
                            double originX = oleStream.ReadR8Token();
                            double originY = oleStream.ReadR8Token();
                            double originZ = oleStream.ReadR8Token();
                            if (this.Items.Contains("X"))
                            {
                                this.items["X"].Direction = directionX;
                                this.items["X"].Origin = originX;
                            }

                            if (this.Items.Contains("Y"))
                            {
                                this.items["Y"].Direction = directionY;
                                this.items["Y"].Origin = originY;
                            }

                            if (this.Items.Contains("Z"))
                            {
                                this.items["Z"].Direction = directionZ;
                                this.items["Z"].Origin = originZ;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Failed to read the scaling items from the OLE stream: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Writes the data of the current instance to the specified <see cref="OleStream"/>.
		/// </summary>
		/// <param name="oleStream">
		/// The <see cref="OleStream"/> where to write.
		/// </param>
		/// <param name="parentStorage">
		/// The <see cref="OleStorage"/> that contains the specified <paramref name="oleStream"/>.
		/// </param>
		/// <returns>
		/// The number of bytes written.
		/// </returns>
        public int WriteToOleStream(OleStream oleStream, OleStorage parentStorage)
        {
            return this.WriteToOleStreamV2(oleStream, parentStorage);
        }

        /// <summary>
        /// Reads the data of the current instance from the specified <see cref="IXStorage"/> element.
        /// </summary>
        /// <param name="st">
        /// The storage element from which to read.
        /// </param>
        public void LoadFromXml(IXStorage st)
        {
            this.items.Clear();

            if (st.HasElement("Metadata"))
            {
                st.LoadElementData("Metadata", this.GetDocumentMetadata());
            }

            // The Items element is always loaded, after the collection was cleared, so a file
            // without it leaves no items.
            st.LoadElementData("Items", this.Items);

            if (st.HasElement("AutoScaling"))
            {
                IXStorage element = st.GetElement("AutoScaling");

                // Each element keeps the current field value as its default, so absent elements
                // leave earlier settings untouched.
                this.Type = PropertyConverter.GetEnumFromString(
                    element.GetElementValue("Type", string.Empty), ScalingType.Measured);
                this.Objective = element.GetElementValue("Objective", this.objective);
                this.ObjectiveName = element.GetElementValue("ObjectiveName", this.objectiveName);
                this.OptovarMagnification = element.GetElementValue("OptovarMagnification", this.optovarMagnification);
                this.Optovar = element.GetElementValue("Optovar", this.optovar);
                this.Reflector = element.GetElementValue("Reflector", this.reflector);
                this.ReflectorMagnification = element.GetElementValue("ReflectorMagnification", this.reflectorMagnification);
                this.CameraName = element.GetElementValue("CameraName", this.CameraName);
                this.CameraAdapter = element.GetElementValue("CameraAdapter", this.cameraAdapter);
                this.CameraAdapterMagnification = element.GetElementValue(
                    "CameraAdapterMagnification", this.cameraAdapterMagnification);
                this.CameraPixelDistance = PropertyConverter.GetSizeFromString(
                    element.GetElementValue("CameraPixelDistance", string.Empty),
                    this.cameraPixelDistance);
                this.CreationDateTime = PropertyConverter.GetDateTimeFromRoundTripFormatString(
                    element.GetElementValue("CreationDateTime", string.Empty),
                    this.creationDateTime);
                this.Rotation = element.GetElementValue("Rotation", this.rotation);
            }
        }

        /// <summary>
        /// Writes the data of the current instance to the specified <see cref="IXStorage"/> element.
        /// </summary>
        /// <param name="st">
        /// The storage element where to write.
        /// </param>
        public void SaveToXml(IXStorage st)
        {
            InformationDocumentMetadata metadata = this.GetDocumentMetadata();
            st.SaveElementDataOrRemoveElement("Metadata", metadata);
            
            IXStorage aste = st.OpenElement("AutoScaling");
            aste.SetElementValue("Type", this.type.ToString());

            // In a partial save, empty strings, NaN magnifications, a zero pixel size and a zero
            // rotation are left out; loading treats them as absent and keeps the defaults.
            if (st.IsFullSave || !string.IsNullOrEmpty(this.objective))
            {
                aste.SetElementValue("Objective", this.objective);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.optovar))
            {
                aste.SetElementValue("Optovar", this.optovar);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.reflector))
            {
                aste.SetElementValue("Reflector", this.reflector);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.cameraAdapter))
            {
                aste.SetElementValue("CameraAdapter", this.cameraAdapter);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.objectiveName))
            {
                aste.SetElementValue("ObjectiveName", this.objectiveName);
            }

            if (st.IsFullSave || !double.IsNaN(this.optovarMagnification))
            {
                aste.SetElementValue("OptovarMagnification", this.optovarMagnification);
            }

            if (st.IsFullSave || !double.IsNaN(this.reflectorMagnification))
            {
                aste.SetElementValue("ReflectorMagnification", this.reflectorMagnification);
            }

            if (st.IsFullSave || !string.IsNullOrEmpty(this.cameraName))
            {
                aste.SetElementValue("CameraName", this.CameraName);
            }

            if (st.IsFullSave || !double.IsNaN(this.cameraAdapterMagnification))
            {
                aste.SetElementValue("CameraAdapterMagnification", this.cameraAdapterMagnification);
            }

            if (st.IsFullSave || (this.cameraPixelDistance.Width != 0 && this.cameraPixelDistance.Height != 0))
            {
                aste.SetElementValue(
                    "CameraPixelDistance", PropertyConverter.GetInvariantStringFromSize(this.cameraPixelDistance));
            }

            if (st.IsFullSave || this.rotation != 0)
            {
                // Rotation is written with four decimals, so finer values are rounded on saving.
                aste.SetFormattedElementValue("Rotation", this.rotation, 4);
            }

            if (st.IsFullSave)
            {
                // The creation time is written in round-trip form, matching the parser used on load.
                aste.SetElementValue(
                    "CreationDateTime", this.creationDateTime.ToString("o", CultureInfo.InvariantCulture));
            }

            st.SaveElementData("Items", this.items);
        }

        /// <summary>
        /// Gets the GUID.
        /// </summary>
        /// <returns>A GUID instance.</returns>
        Guid IGetPersistenceGuid.GetGuid()
        {
            // This fixed id identifies the persisted type and must stay the same for stored data
            // to be recognized.
            return new Guid(0xF6977571, 0x21FF, 0x11D2, 0xBE, 0xC0, 0x0, 0x60, 0x08, 0x49, 0x3c, 0x9B);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A new <see cref="Scaling"/> instance.</returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <inheritdoc/>
        protected override void FreezeEventsCore(bool freeze)
        {
            base.FreezeEventsCore(freeze);
            this.items.FreezeEvents(freeze);
        }

        /// <inheritdoc/>
        protected override void OpenCore(IStorageItem storageItem, bool readOnly, bool loadOnDemand)
        {
            // Files with other extensions are ignored and the document stays as it is.
            if (storageItem.HasExtension(Extension))
            {
                this.LoadFromXmlFile(storageItem);
            }
        }

        /// <inheritdoc/>
        protected override void SaveCore(IStorageItem storageItem, bool saveCopy)
        {
            this.SaveToXmlFile("Scaling", storageItem);
        }

        private DistanceUnitItem GetDistanceUnitItem(ImageDimension dimension)
        {
            string index = dimension.ToString();
            if (this.Items.Contains(index))
            {
                var u = this.Items[index] as DistanceUnitItem;
                if (u != null && !u.IsReciprocal)
                {
                    return u;
                }
            }

            // Thrown when the dimension is missing, is not a distance, or is reciprocal; the
            // NotNull getters depend on this never returning null.
            throw new InvalidDataException(
                string.Format(ResourceStrings.NoValidScalingInformationMessage, dimension));
        }

        private void UpdateUnitItem(string dimension, bool isReciprocal)
        {
            Items.PerformAction(delegate()
            {
                // The non-short-circuit & evaluates both sides; only a present item with the flag
                // set is replaced, so a false flag never turns a reciprocal item back.
                if (this.Items.Contains(dimension) & isReciprocal)
                {
                    DistanceUnitItem newItem = null;
                    // Only distance items can be made reciprocal; any other unit type is left as
                    // it is.
                    if (this.Items[dimension] is DistanceUnitItem)
                    {
                        DistanceUnitItem item = this.Items[dimension] as DistanceUnitItem;
                        item = new DistanceUnitItem(item.TotalPicometers, isReciprocal);
                        newItem = item;
                    }
                    else
                    {
                        return;
                    }

                    newItem.Id = dimension;
                    // The item is removed and re-added rather than changed in place, because the
                    // reciprocal state is fixed when a DistanceUnitItem is built.
                    this.items.Remove(dimension);
                    this.items.Add(newItem);
                }
            }, Access.Write);
        }

        private int WriteToOleStreamV2(OleStream oleStream, OleStorage parentStorage)
        {
            // Always writes version 536875010, which lies below the 536875011 threshold, so the
            // reader stops after the matrix and reciprocal flags, directions and origins are not
            // round-tripped.
            int bytesWritten = oleStream.WriteIntegerToken(536875010);
            bytesWritten += this.WriteToOleStreamV2Data(oleStream);
            return bytesWritten;
        }

        private int WriteToOleStreamV2Data(OleStream oleStream)
        {
            int bytesWritten = oleStream.WriteStringToken("Scaling1");
            bytesWritten += oleStream.WriteIntegerToken(0);

            // Write Scalings for X, Y, Z
            for (int i = 0; i < 3; i++)
            {
                string dim = string.Empty;
                switch (i)
                {
                    case 0:
                        dim = "X";
                        break;
                    case 1:
                        dim = "Y";
                        break;
                    case 2:
                        dim = "Z";
                        break;
                }

                UnitItem unit = this.Items.Contains(dim) ? this.Items[dim] : null;
                // Distances are always written in micrometers whatever their display unit; on
                // reading, the Micrometer code scales them back by 1e-6 to meters.
                if (unit is DistanceUnitItem)
                {
                    var item = unit as DistanceUnitItem;
                    bytesWritten += oleStream.WriteDoubleToken(item.TotalMicrometers);
                    bytesWritten += oleStream.WriteIntegerToken((int)ZiplScalingType.Micrometer);
                }
                else if (unit is TimeSpanUnitItem)
                {
                    var item = unit as TimeSpanUnitItem;
                    bytesWritten += oleStream.WriteDoubleToken(item.TotalSeconds);
                    bytesWritten += oleStream.WriteIntegerToken((int)ZiplScalingType.Second);
                }
                else if (unit is PixelUnitItem)
                {
                    bytesWritten += oleStream.WriteDoubleToken(1);
                    bytesWritten += oleStream.WriteIntegerToken((int)ZiplScalingType.Pixel);
                } 
                else
                {
                    bytesWritten += oleStream.WriteDoubleToken(1);
                    bytesWritten += oleStream.WriteIntegerToken((int)ZiplScalingType.Pixel);
                }

                // The empty token, 0 and 1 fill the slots for name, march factor and threshold
                // that the reader skips.
                bytesWritten += oleStream.WriteEmptyToken();

                bytesWritten += oleStream.WriteDoubleToken(0);
                bytesWritten += oleStream.WriteDoubleToken(1);
            }

            // Write Translation and Rotation Matrix
            for (int i = 0; i < 16; i++)
            {
                bytesWritten += oleStream.WriteDoubleToken(0);
            }

            return bytesWritten;
        }

        /// <summary>
        /// The letter codes are the numeric values stored in the binary stream; changing them
        /// breaks reading of existing files.
        /// </summary>
        private enum ZiplScalingType
        {
            Pixel = 0,
            Centimeter = 'J',
            Decameter = 'G',
            Decimeter = 'I',
            Gigameter = 'C',
            Hectometer = 'F',
            Inch = 'Q',
            Kilometer = 'E',
            Megameter = 'D',
            Meter = 'H',
            Micrometer = 'L',
            Mil = 'T',
            Millimeter = 'K',
            Nanometer = 'M',
            Second = '\x88'
        }
    }
}
