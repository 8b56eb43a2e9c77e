using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
namespace Zenlelio.Micro.Imaging.View;
[System.Diagnostics.DebuggerDisplay("ChannelSetting: Id={Id}, Name={Name} for {ImageDocumentNameForDebugging}, {Low}, {High}, {Gamma}, {ColorMode}")]
public class ChannelSetting : DataMapping, IChannelDisplayInfo, INotifyWeakPropertyChanged, System.ComponentModel.INotifyPropertyChanged, INotifyOnlyWeakPropertyChanged
{
    private const ChannelColorModes DefaultColorMode = ChannelColorModes.Color;
    private const double DefaultWeight = 1d;
    private const double DefaultThreshold = 0d;
    private const string DefaultPaletteName = "";
    private const IlluminationType DefaultIlluminationType = IlluminationType.None;
    private static readonly Color DefaultColor = Colors.Transparent;
    private static MetadataListItemCollection colorModeListItems;
    private double threshold;
    private BitmapSource colorStrip;
    private ImagePalette actualPalette;
    private Color originalColor = DefaultColor;
    private string id;
    private string name;
    private string description;
    private string shortDescription;
    private string dyeName;
    private string shortName;
    private IlluminationType illuminationType;
    private double dyeMaxEmission;
    private double dyeMaxExcitation;
    private string dyeId;
    private IXStorage channelUnit;
    private DimensionChannelMetadata dimensionChannel;
    private bool canAlwaysBeDeselected;

    /// <summary>
    /// The Brush of this instance.
    /// </summary>
    SolidColorBrush brush;

    /// <summary>
    /// The NoneBrush of this instance.
    /// </summary>
    System.Windows.Media.Brush noneBrush;

    /// <summary>
    /// The HasCustomPalette of this instance.
    /// </summary>
    bool hasCustomPalette;

    /// <summary>
    /// The color mode for this channel.
    /// </summary>
    ChannelColorModes colorMode = DefaultColorMode;

    /// <summary>
    /// Is this channel selected?
    /// </summary>
    bool isSelected = true;

    /// <summary>
    /// Is this channel available?
    /// </summary>
    bool isAvailable = true;
    private string compositing;

    /// <summary>
    /// Weight per channel.
    /// </summary>
    double weight = DefaultWeight;

    /// <summary>
    /// The current color of this channel. This is the color used by the <see cref="P:Zenlelio.Micro.Imaging.View.ChannelSetting.ColorMode" /> <see cref="F:Zenlelio.Micro.Imaging.View.ChannelColorModes.Color" />.
    /// </summary>
    Color color = DefaultColor;

    /// <summary>
    /// The name of the palette.
    /// </summary>
    string paletteName = DefaultPaletteName;
    private System.Guid dyeDatabaseId = Guid.Empty;

    /// <summary>
    /// The detector-based gamma default, used as fallback reset value.
    /// </summary>
    double detectorGammaDefault = double.NaN;

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelSetting" /> class.
    /// </summary>
    public ChannelSetting() {}

    /// <summary>
    /// Gets the default colors.
    /// </summary>
    public static MetadataListItemCollection DefaultColors
    {
        get
        {
            MetadataListItemCollection retValue = new
                MetadataListItemCollection
                    (Colors.White,    "@S_White|White",   
                     Colors.Aqua,     "@S_Turquoise|Turquoise",   
                     Colors.Blue,     "@S_Blue|Blue",   
                     Colors.Lime,     "@S_Green|Green", 
                     Colors.Yellow,   "@S_Yellow|Yellow",
                     Color.FromRgb(255, 127, 0), "@S_Orange|Orange",
                     Colors.Red,      "@S_Red|Red",    
                     Colors.Fuchsia,  "@S_Violet|Violet"
                    );

            return retValue;
        }
    }

    /// <summary>
    /// Finds the color mode list items.
    /// </summary>
    public static MetadataListItemCollection ColorModeListItems
    {
        get
        {
            // This is built once and shared by all instances. There is no locking, so concurrent
            // first reads may each build a collection.
            if (colorModeListItems == null)
            {
                colorModeListItems = new MetadataListItemCollection
                        (ChannelColorModes.None,        "@S_None|None",
                        ChannelColorModes.Color,        "S_Color|Color",
                        ChannelColorModes.Color,        "S_Custom|Custom",
                         ChannelColorModes.Dye,            "@S_Dye|Dye",
                         ChannelColorModes.Palette,     "@S_Palette|Palette",
                         ChannelColorModes.Depth,        "@S_Depth|Depth",
                         ChannelColorModes.Indeterminate,"-"
                        );
            }
            return colorModeListItems;
        }
    }


    /// <summary>
    /// Finds the color selection list items.
    /// </summary>
    public MetadataListItemCollection ColorSelectionListItems
    {
        get
        {
            // DefaultColors builds a new collection on every read, so adding the Original entry
            // does not alter a shared list.
            MetadataListItemCollection retValue = DefaultColors;
            retValue.Add(new MetadataListItem(this.OriginalColor, "@S_Original|Original"));
            return retValue;
        }
    }


    /// <summary>
    /// Gets the brush used for displaying a representative color. Note, this property may be null.
    /// </summary>
    public SolidColorBrush Brush
    {
        get
        {
            if (this.brush == null)
            {
                // Alpha is forced to 255 so the swatch is always opaque. For example, the default
                // Transparent color (#00FFFFFF) shows as opaque white. The brush is frozen and
                // cached until Color changes.
                this.brush = (SolidColorBrush)new SolidColorBrush(Color.FromArgb(255, Color.R, Color.G, Color.B)).GetAsFrozen();
            }

            return this.brush;
        }
    }

    /// <summary>
    /// Gets the color strip for the current color mode. Note, this property may be null.
    /// </summary>
    public BitmapSource ColorStrip
    {
        get
        {
            if (colorStrip == null)
            {
                if (ColorMode == ChannelColorModes.None)
                {
                    // None mode has no strip. The field stays null, so the mode is re-checked on
                    // each read.
                    this.colorStrip = null;
                }
                else if (ColorMode == ChannelColorModes.Palette)
                {
                    // This can be null when no palette could be built, and the strip then stays
                    // uncached, so it is retried on the next read.
                    colorStrip = ActualPalette?.ColorStrip;
                }
                else
                {
                    Color c = this.Color;
                    // Pixels are in Bgr24 order: 256 pixels, one row, 3 bytes each, giving a
                    // stride of 768. For example, pure red gives the bytes 0, 0, 255 for every
                    // pixel.
                    var data = new byte[256 * 3];
                    for (int i = 0; i < 256; i++)
                    {
                        int j = 3 * i;
                        data[j] = c.B;
                        data[j + 1] = c.G;
                        data[j + 2] = c.R;
                    }

                    colorStrip = BitmapSource.Create(256, 1, 96, 96, PixelFormats.Bgr24, null, data, 3 * 256);
                }
            }
            return colorStrip;
        }
    }


    /// <summary>
    /// Gets the channel color brush.
    /// </summary>
    public System.Windows.Media.Brush ChannelColorBrush
    {
        get
        {
            if (ColorMode == ChannelColorModes.Color || ColorMode == ChannelColorModes.Custom || ColorMode == ChannelColorModes.Dye)
            {
                return Brush;
            }
            else if (ColorMode == ChannelColorModes.None)
            {
                return GetNoneBrush();
            }
            else
            {
                // A new frozen brush is made on each read for palette and depth modes. In None
                // mode the strip may be null, but that mode is handled above.
                var brush = new ImageBrush(ColorStrip);
                brush.Stretch = Stretch.Fill;
                return (System.Windows.Media.Brush)brush.GetAsFrozen();
            }
        }
    }

    public ImagePalette ActualPalette
    {
        get
        {
            if (actualPalette == null)
            {
                ImagePalette palette = null;
                if (ColorMode == ChannelColorModes.Palette && PaletteName != null)
                {
                    palette = ImagePaletteManager.Instance.TryOpen(PaletteName);
                }
                else if (ColorMode == ChannelColorModes.Color || ColorMode == ChannelColorModes.Custom)
                {
                    palette = new ImagePalette();
                    palette.PresetLinear(Color);
                }
                else if (ColorMode == ChannelColorModes.Dye)
                {
                    palette = new ImagePalette();
                    // Dye mode uses the dye's original color, not the current Color.
                    palette.PresetLinear(OriginalColor);
                }

                // A mode without its own palette, or a palette name that fails to open, falls back
                // to a plain linear palette. The result is therefore never null.
                if (palette == null)
                {
                    palette = new ImagePalette();
                    palette.InitLinear();
                }
                actualPalette = palette;
            }
            return actualPalette;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the color is default color.
    /// </summary>
    public bool HasDefaultColor => color == DefaultColor;

    /// <summary>
    /// Gets or sets a unique Id of the channel.
    /// </summary>
    [AllowNull]
    public string Id
    {
        get => id;
        set
        {
            if (id != value)
            {
                id = value;
                this.OnPropertyChanged(nameof(Id));
            }
        }
    }

    /// <summary>
    /// When attached to an ImageSource, each channel has a corresponding DimensionChannelMetadata.
    /// </summary>
    /// <remarks>
    /// The index of a DimensionChannelMetadata in the Metadata collection refers to the corresponding ChannelSetting index.
    /// DimensionChannelMetadata is always derived from ChannelSetting, which means changes need to be forwarded to it
    /// by calling its OnModified.
    /// </remarks>
    public DimensionChannelMetadata DimensionChannel
    {
        get => dimensionChannel;
        set
        {
            dimensionChannel = value;
            OnPropertyChanged(nameof(DimensionChannel));
        } 
    }

    /// <summary>
    /// Gets or sets the default name of the channel.
    /// </summary>
    [AllowNull]
    public string Name
    {
        get => name;
        set
        {
            if (name != value)
            {
                name = value;
                this.OnPropertyChanged(nameof(Name));

                // ShortName might depend on the friendly name, so invalidate it as well.
                this.OnPropertyChanged(nameof(ShortName));
                this.OnPropertyChanged(nameof(ShortDescription));
            }
            // Any assignment through this setter clears the flag, even when the value is
            // unchanged. AssignDefaultNameForIndex therefore sets the flag back only after
            // assigning the name.
            HasDefaultName = false;
        }
    }

    /// <summary>
    /// Gets or sets the description of the channel
    /// </summary>
    [AllowNull]
    public string Description
    {
        get => description;
        set
        {
            if (description != value)
            {
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
    }

    /// <summary>
    /// Gets the short description of the channel - ShortDescription or Name when none.
    /// </summary>
    [AllowNull]
    public string ShortDescription
    {
        // A blank or whitespace short description falls back to Name. This is why the Name setter
        // also raises ShortDescription.
        get => !string.IsNullOrWhiteSpace(shortDescription) ? shortDescription : Name;
        set
        {
            if (shortDescription != value)
            {
                shortDescription = value;
                OnPropertyChanged(nameof(ShortDescription));
            }
        }
    }

    /// <summary>
    /// Gets or sets the name of the dye.
    /// </summary>
    [AllowNull]
    public string DyeName
    {
        get => dyeName;
        set
        {
            if (dyeName != value)
            {
                dyeName = value;
                this.OnPropertyChanged(nameof(DyeName));

                // ShortName might depend on the DyeName, so invalidate it as well.
                this.OnPropertyChanged(nameof(ShortName));
            }
        }
    }

    /// <summary>
    /// Gets or sets the short name of the channel
    /// </summary>
    public string ShortName
    {
        get
        {
            if (!string.IsNullOrEmpty(shortName))
            {
                return shortName;
            }

            // Without an explicit short name, the name is cut to its first 8 characters. For
            // example, "Channel 12" becomes "Channel ". An empty name gives "??".
            string value = string.IsNullOrEmpty(this.name) ? "??" : this.name;
            return value.Length > 8 ? value[0..8] : value;
        }
        set
        {
            if (this.shortName != value)
            {
                this.shortName = value;
                this.OnPropertyChanged(nameof(ShortName));
            }
        }
    }

    /// <summary>
    /// Gets or sets the illumination type of the channel
    /// </summary>
    public IlluminationType IlluminationType
    {
        get => this.illuminationType;
        set
        {
            if (illuminationType != value)
            {
                this.illuminationType = value;
                OnPropertyChanged(nameof(IlluminationType));
            }
        }
    }

    /// <summary>
    /// Gets or sets the maximum emission wave length of the appropriate dye of the channel
    /// </summary>
    public double DyeMaxEmission
    {
        get => this.dyeMaxEmission;
        set
        {
            if (this.dyeMaxEmission != value)
            {
                this.dyeMaxEmission = value;
                this.OnPropertyChanged(nameof(DyeMaxEmission));
            }
        }
    }

    /// <summary>
    /// Gets or sets the maximum excitation wave length of the appropriate dye of the channel
    /// </summary>
    public double DyeMaxExcitation
    {
        get => this.dyeMaxExcitation;
        set
        {
            if (this.dyeMaxExcitation != value)
            {
                this.dyeMaxExcitation = value;
                this.OnPropertyChanged(nameof(DyeMaxExcitation));
            }
        }
    }

    /// <summary>
    /// The GUID of the dye in the dye database
    /// </summary>
    public System.Guid DyeDatabaseId
    {
        get => this.dyeDatabaseId;
        set
        {
            if (this.dyeDatabaseId != value)
            {
                this.dyeDatabaseId = value;
                this.OnPropertyChanged(nameof(DyeDatabaseId));
            }
        }
    }

    /// <summary>
    /// Gets or sets the dye id of the channel.
    /// </summary>
    [AllowNull]
    public string DyeId
    {
        get => this.dyeId;
        set
        {
            if (this.dyeId != value)
            {
                this.dyeId = value;
                this.OnPropertyChanged(nameof(DyeId));
            }
        }
    }

    /// <summary>
    /// Gets or sets the current color of this channel. This is the color used by the <see cref="ColorMode" /> <see cref="ChannelColorModes.Color" />.
    /// </summary>
    public Color Color
    {
        get
        {
            return this.color;
        }
        set
        {
            if (color != value)
            {
                this.color = value;
                this.colorStrip = null;
                this.actualPalette = null;
                brush = null;

                this.OnPropertyChanged(nameof(Color));
                this.OnPropertyChanged(nameof(ColorStrip));
                this.OnPropertyChanged(nameof(ChannelColorBrush));
                this.OnPropertyChanged(nameof(ActualPalette));
                this.OnPropertyChanged(nameof(Brush));
            }
        }
    }

    /// <summary>
    /// Gets or sets the original color of the dye.
    /// This value will be restored when ColorMode is set to Dye.
    /// </summary>
    public Color OriginalColor
    {
        get
        {
            return this.originalColor;
        }
        set
        {
            if (this.originalColor != value)
            {
                this.originalColor = value;
                this.OnPropertyChanged(nameof(OriginalColor));
                this.OnPropertyChanged(nameof(this.ColorSelectionListItems));
            }
        }
    }

    /// <summary>
    /// Gets or sets the color mode for this channel.
    /// </summary>
    public ChannelColorModes ColorMode
    {
        get
        {
            return this.colorMode;
        }
        set
        {
            // Only a single flag may be set. Zero passes this check, so any mode whose value is
            // zero is accepted.
            if (CountFlags((int)value) > 1)
            {
                throw new ArgumentException($"Must be a single colormode.", nameof(value));
            }

            // The cached strip and palette are cleared before the change notifications are raised.
            // Bindings that re-read ColorStrip or ActualPalette while handling them then rebuild
            // the caches for the new mode.
            if (this.colorMode != value)
            {
                this.colorMode = value;
                this.colorStrip = null;
                this.actualPalette = null;

                this.OnPropertyChanged(nameof(ColorMode));
                this.OnPropertyChanged(nameof(ColorStrip));
                this.OnPropertyChanged(nameof(ChannelColorBrush));
                this.OnPropertyChanged(nameof(ActualPalette));
                this.OnPropertyChanged(nameof(Brush));
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this channel is selected.
    /// </summary>
    public bool IsSelected
    {
        get
        {
            return this.isSelected;
        }
        set
        {
            if (this.isSelected != value)
            {
                this.isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this channel is available.
    /// </summary>
    public bool IsAvailable
    {
        get => isAvailable;
        set
        {
            if (isAvailable != value)
            {
                isAvailable = value;
                OnPropertyChanged(nameof(IsAvailable));
            }
        }
    }

    /// <summary>
    /// Gets or sets the name of the palette.
    /// </summary>
    [AllowNull]
    public string PaletteName
    {
        get
        {
            return paletteName;
        }
        set
        {
            // Null is ignored and keeps the previous name. Opening the palette only feeds the
            // manager's recently used list, and a name that cannot be opened is still stored.
            if (paletteName != value && value != null)
            {
                paletteName = value;
                this.colorStrip = null;
                this.actualPalette = null;

                this.OnPropertyChanged(nameof(PaletteName));
                this.OnPropertyChanged(nameof(ColorStrip));
                this.OnPropertyChanged(nameof(ChannelColorBrush));
                this.OnPropertyChanged(nameof(ActualPalette));
                this.OnPropertyChanged(nameof(Brush));

                ImagePalette palette = ImagePaletteManager.Instance.TryOpen(paletteName);
                if (palette != null)
                {
                    ImagePaletteManager.Instance.AddToRecentlyUsedItems(palette);
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the weight of the channel.
    /// </summary>
    public double Weight
    {
        get
        {
            return this.weight;
        }
        set
        {
            if (this.weight != value)
            {
                this.weight = value;
                this.OnPropertyChanged(nameof(Weight));
            }
        }
    }

    /// <summary>
    /// Gets or sets  the threshold value.
    /// </summary>
    public double Threshold
    {
        get
        {
            return this.threshold;
        }
        set
        {
            if (this.threshold != value)
            {
                this.threshold = value;
                this.OnPropertyChanged(nameof(Threshold));
            }
        }
    }

    /// <summary>
    /// Gets or sets the HasCustomPalette.
    /// </summary>
    public bool HasCustomPalette
    {
        get => this.hasCustomPalette;
        set
        {
            if (value != this.HasCustomPalette)
            {
                this.hasCustomPalette = value;
                this.OnThisPropertyChanged("HasCustomPalette");
            }
        }
    }

    /// <summary>
    /// Gets or sets the detector-based gamma default used as fallback for Reset.
    /// </summary>
    public double DetectorGammaDefault
    {
        get => detectorGammaDefault;
        set
        {
            if (detectorGammaDefault != value)
            {
                detectorGammaDefault = value;
                OnPropertyChanged(nameof(DetectorGammaDefault));
            }
        }
    }

    /// <summary>
    /// Gets or sets the unit.
    /// </summary>
    /// <remarks>
    /// We store this in _channelUnit to be properly serialized in a metadata xml.
    /// The metadata reader does not access these properties directly (_channelUnit/ChannelUnit)
    /// to prevent any unnecessary property change events from being fired.
    /// </remarks>
    [AllowNull]
    public string ChannelUnit
    {
        get
        {
            if (channelUnit == null) return String.Empty;
            string retValue = channelUnit.GetElementValue("UnitI", string.Empty);
            return retValue;
        }
        set
        {
            // The unit storage is created lazily on the first write. These setters raise no change
            // notifications.
            if (channelUnit == null)
                channelUnit = new XStorage("ChannelUnit");

            channelUnit.SetElementValue("UnitI", value);
        }
    }

    /// <summary>
    /// Gets or sets the unit factor.
    /// </summary>
    /// <remarks>
    /// We store this in _channelUnit to be properly serialized in a metadata xml.
    /// The metadata reader does not access these properties directly (_channelUnit/ChannelUnit)
    /// to prevent any unnecessary property change events from being fired.
    /// </remarks>
    public double ChannelUnitFactorI
    {
        get
        {
            // When no unit storage exists, this reads NaN, and the unit text reads empty.
            if (channelUnit == null) return double.NaN;
            double retValue = channelUnit.GetElementValue("FactorI", double.NaN);
            return retValue;
        }
        set
        {
            if (channelUnit == null)
                channelUnit = new XStorage("ChannelUnit");

            channelUnit.SetElementValue("FactorI", value);
        }
    }

    /// <summary>
    /// Gets or sets the unit offset.
    /// </summary>
    /// <remarks>
    /// We store this in _channelUnit to be properly serialized in a metadata xml.
    /// The metadata reader does not access these properties directly (_channelUnit/ChannelUnit)
    /// to prevent any unnecessary property change events from being fired.
    /// </remarks>
    public double ChannelUnitOffsetI
    {
        get
        {
            if (channelUnit == null) return double.NaN;
            double retValue = channelUnit.GetElementValue("OffsetI", double.NaN);
            return retValue;
        }
        set
        {
            if (channelUnit == null)
                channelUnit = new XStorage("ChannelUnit");

            channelUnit.SetElementValue("OffsetI", value);
        }
    }

    /// <summary>
    /// Gets a value indicating whether this channel has a default name.
    /// </summary>
    public bool HasDefaultName { get;private set; }

    /// <summary>
    /// Gets or sets whether the channel is available for deselection.
    /// </summary>
    /// <value>The can always be deselected.</value>
    public bool CanAlwaysBeDeselected
    {
        get { return this.canAlwaysBeDeselected; }
        set { this.canAlwaysBeDeselected = value; }
    }

    /// <summary>
    /// Name of the overlay compositing mode: "normal", "additive", "overlay".
    /// </summary>
    public string Compositing
    {
        // The value can be null when it was never set or was not present in the loaded XML.
        [return: MaybeNull]
        get => this.compositing;
        set => this.SetProperty(ref this.compositing, value);
    }

    /// <summary>
    /// Creates the id for index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns>string of the channel.</returns>
    public static string CreateIdForIndex(int index)
    {
        // For example, index 2 gives "Channel:2". Invariant culture keeps the digits stable across
        // locales.
        return String.Format(CultureInfo.InvariantCulture, "Channel:{0}", index);
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>The ChannelSetting</returns>
    public ChannelSetting Clone()
    {
        // Fields are assigned directly rather than through the properties. This way the clone
        // raises no change notifications and does not touch the palette manager's recently used
        // list.
        ChannelSetting retValue = new ChannelSetting();
        this.CopyDataMappingFieldsTo(retValue);

        retValue.shortName = shortName;
        retValue.color = Color;
        retValue.originalColor = OriginalColor;
        retValue.colorMode = ColorMode;
        retValue.dyeName = DyeName;
        retValue.illuminationType = IlluminationType;
        retValue.dyeMaxEmission = DyeMaxEmission;
        retValue.dyeMaxExcitation = DyeMaxExcitation;
        retValue.dyeDatabaseId = DyeDatabaseId;
        retValue.dyeId = DyeId;
        retValue.name = Name;
        retValue.paletteName = PaletteName;
        retValue.weight = Weight;
        retValue.threshold = Threshold;
        retValue.id = Id;
        retValue.isSelected = this.isSelected;
        retValue.description = this.description;
        retValue.compositing = this.compositing;
        retValue.hasCustomPalette = hasCustomPalette;
        // The clone's fields are already set above, so its ActualPalette getter builds a palette
        // for the copied mode. The custom palette is then copied into it through an XML round trip
        // rather than by sharing the instance.
        if (HasCustomPalette)
        {
            XStorage storage = new XStorage("tmp");
            ActualPalette.SaveToXml(storage, false);
            retValue.ActualPalette.LoadFromXml(storage);
        }

        if(this.dimensionChannel != null)
        retValue.dimensionChannel = this.dimensionChannel.Clone();
        
        
        return retValue;
    }

    /// <summary>
    /// Assigns a Id for the given index.
    /// </summary>
    /// <param name="index">Id index.</param>
    /// <remarks>
    /// Use this only when reloading metadata and the Id is not present.
    /// </remarks>
    public void AssignIdForIndex(int index)
    {
        // The field is written directly, so no change notification is raised during reloading.
        this.id = ChannelSetting.CreateIdForIndex(index);
    }

    /// <summary>
    /// Assigns the Id and friendly name when not present for the given index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <remarks>
    /// Use this only when reloading metadata and the Id is not present.
    /// </remarks>
    public void AssignDefaultNameForIndex(int index)
    {
        // The index is zero-based, but the name is one-based. For example, index 0 gives "C1".
        this.Name = String.Format(CultureInfo.InvariantCulture, "C{0}", index + 1);
        HasDefaultName = true;
    }

    /// <summary>
    /// Merges the specified other <see cref="ChannelSetting" />.
    /// </summary>
    /// <param name="other">The other <see cref="ChannelSetting" />.</param>
    /// <param name="mergeColorSetting">
    /// Optionally merge the color settings of any of the <see cref="ChannelSetting" />s.
    /// </param>
    /// <param name="mergeSelectionState">
    /// Optionally merge the selection states of any of the <see cref="ChannelSetting" />s.
    /// </param>
    public void Merge(ChannelSetting other, bool mergeColorSetting, bool mergeSelectionState = false)
    {
        this.Low = other.Low;
        this.High = other.High;
        this.Gamma = other.Gamma;
        SetLowerBestFitThreshold(other.LowerBestFitThreshold);
        SetUpperBestFitThreshold(other.UpperBestFitThreshold);
        SetAutoApplyMode(other.AutoApplyMode);
        IsAutoApplyEnabled = other.IsAutoApplyEnabled;
        this.Weight = other.Weight;
        this.Threshold = other.Threshold;
        // The spline points are cloned rather than shared, so later edits to either channel do not
        // affect the other.
        this.SplinePoints = other.SplinePoints?.Clone();
        this.IsSplineMode = other.IsSplineMode;
        
        if (mergeColorSetting)
        {
            // The mode is applied before the color, and both setters clear the cached strip and
            // palette. Color is only merged when it is requested.
            this.ColorMode = other.ColorMode;
            this.Color = other.Color;
        }
        
        if (mergeSelectionState)
        {
            this.IsSelected = other.IsSelected;
        }
    }

    /// <summary>
    /// Sets the default weight to 1.
    /// </summary>
    public void SetDefaultWeight()
    {
        this.Weight = 1.0;
    }

    /// <summary>
    /// Sets the default threshold to 0.
    /// </summary>
    public void SetDefaultThreshold()
    {
        this.Threshold = 0.0;
    }

    protected override void ResetCore()
    {
        this.SetDefaultWeight();
        this.SetDefaultThreshold();

        // Prefer detector-based gamma default when one is set.
        if (!double.IsNaN(detectorGammaDefault))
        {
            Gamma = detectorGammaDefault;
        }
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);

        // A missing id is filled from the name through the property, so saving can raise a change
        // notification. If the name is also empty, the id attribute is written empty.
        if (string.IsNullOrEmpty(id))
        {
            this.Id = this.name;
        }

        st.SetAttributeValue(nameof(Id), this.id);

        if (!String.IsNullOrEmpty(this.name))
        {
            st.SetAttributeValue(nameof(Name), this.name);
        }

        if (!string.IsNullOrEmpty(this.description))
        {
            st.SetElementValue(nameof(Description), this.description);
        }

        if (!string.IsNullOrEmpty(this.dyeName))
        {
            st.SetElementValue(nameof(DyeName), this.dyeName);
        }

        if (!string.IsNullOrEmpty(this.shortName))
        {
            st.SetElementValue(nameof(ShortName), this.shortName);
        }

        if (this.illuminationType != IlluminationType.None)
        {
            st.SetConvertedElementValue(nameof(IlluminationType), this.illuminationType);
        }

        if (this.dyeMaxEmission != 0)
        {
            st.SetElementValue(nameof(DyeMaxEmission), this.dyeMaxEmission);
        }

        if (this.dyeMaxExcitation != 0)
        {
            st.SetElementValue(nameof(DyeMaxExcitation), this.dyeMaxExcitation);
        }

        // DyeId is always written, even when null or empty, unlike the other dye fields.
        st.SetElementValue(nameof(DyeId), this.dyeId);
        if (this.dyeDatabaseId != Guid.Empty)
        {
            st.SetElementValue(nameof(DyeDatabaseId), this.dyeDatabaseId);
        }

        // Elements equal to their defaults are omitted. LoadFromXmlCore falls back to the same
        // defaults, so a save followed by a load reproduces the values.
        if (Color != DefaultColor)
        {
            st.SetElementValue(nameof(Color), PropertyConverter.GetInvariantStringFromColor(Color));
        }

        if (colorMode != DefaultColorMode)
        {
            st.SetElementValue(nameof(ColorMode), colorMode.ToString());
        }

        if (this.originalColor != DefaultColor)
        {
            st.SetElementValue(nameof(OriginalColor), PropertyConverter.GetInvariantStringFromColor(this.originalColor));
        }

        if(this.isSelected == false)
        {
            st.SetElementValue(nameof(IsSelected), this.isSelected);
        }
        
        if (!string.IsNullOrWhiteSpace(this.Compositing))
        {
            // Compositing is stored in lower case, so it is read back in lower case whatever
            // casing was set.
            st.SetElementValue(nameof(Compositing), this.Compositing.ToLowerInvariant());
        }

        if (paletteName != DefaultPaletteName)
        {
            st.SetElementValue(nameof(PaletteName), paletteName);
        }

        if (weight != DefaultWeight)
        {
            st.SetElementValue(nameof(Weight), weight);
        }

        if (this.threshold != DefaultThreshold)
        {
            st.SetElementValue(nameof(Threshold), this.threshold);
        }

        if (this.channelUnit != null)
        {
            st.SetElement(channelUnit);
        }

        // The palette content is saved only when it is marked custom. A named palette is restored
        // from PaletteName alone.
        if (HasCustomPalette)
        {
            IXStorage storage = st.OpenElement("Palette");
            ActualPalette.SaveToXml(storage, false);
        }
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // legacy format
        id = st.GetAttributeValue(nameof(Id), id);
        Name = st.GetAttributeValue(nameof(Name), name);
        // A Color attribute marks the older layout, in which the channel is stored entirely as
        // attributes of the element. In that layout, description, dye details, palette and unit
        // are not read.
        if (st.HasAttribute(nameof(Color)))
        {
            // The channel is described by attributes of a 'channel' element
            DyeName = st.GetAttributeValue(nameof(DyeName), dyeName);
            // An absent or unparsable color falls back to Transparent, which is DefaultColor.
            // Because of this, a color that was omitted on save comes back unchanged.
            Color = PropertyConverter.GetColorFromInvariantString(st.GetAttributeValue(nameof(Color), "Transparent"), DefaultColor);
            ColorMode = PropertyConverter.GetEnumFromString(st.GetAttributeValue(nameof(ColorMode), DefaultColorMode.ToString()), DefaultColorMode);
            Weight = st.GetAttributeValue(nameof(Weight), DefaultWeight);
            Threshold = st.GetAttributeValue(nameof(Threshold), DefaultThreshold);
        }
        else
        {
            // The channel is described by child elements
            if (st.HasElement(nameof(Name)))
            {
                Name = st.GetElementValue(nameof(Name), name);
            }

            Description = st.GetElementValue(nameof(Description), description);
            DyeName = st.GetElementValue(nameof(DyeName), dyeName);
            ShortName = st.GetElementValue(nameof(ShortName), shortName);
            this.IlluminationType = st.GetConvertedElementValue(nameof(IlluminationType), IlluminationType.None);
            DyeMaxEmission = st.GetElementValue(nameof(DyeMaxEmission), 0.0);
            DyeMaxExcitation = st.GetElementValue(nameof(DyeMaxExcitation), 0.0);
            DyeId = st.GetElementValue(nameof(DyeId), dyeId);

            // Parse the dye database id safely
            Guid dbId;
            // A missing or malformed id becomes Guid.Empty, which is the value that SaveToXmlCore
            // omits.
            if (!Guid.TryParse(st.GetElementValue(nameof(DyeDatabaseId), string.Empty), out dbId))
            {
                dbId = Guid.Empty;
            }
            DyeDatabaseId = dbId;
            Color = PropertyConverter.GetColorFromInvariantString(st.GetElementValue(nameof(Color), "Transparent"), DefaultColor);
            ColorMode = PropertyConverter.GetEnumFromString(st.GetElementValue(nameof(ColorMode), DefaultColorMode.ToString()), DefaultColorMode);
            Compositing = st.GetElementValue(nameof(Compositing),this.Compositing);
            OriginalColor = PropertyConverter.GetColorFromInvariantString(st.GetElementValue(nameof(OriginalColor), "Transparent"), DefaultColor);
            // IsSelected is only written when false, so a missing element keeps the current value,
            // which is true for a new instance.
            this.IsSelected = st.GetElementValue(nameof(IsSelected), isSelected);
            // When no palette element is present, the default name is passed in. A null value
            // would be ignored by the setter.
            PaletteName = st.GetElementValue(nameof(PaletteName), DefaultPaletteName);

            // The stored palette is only loaded when the mode is Palette and the name no longer
            // opens through the manager. A named palette that can still be opened takes
            // precedence. This check relies on ColorMode and PaletteName having been read above,
            // so this block must stay after them.
            IXStorage st1 = st.GetElement("Palette");
            if (st1 != null)
            {
                if (ColorMode == ChannelColorModes.Palette
                    && ImagePaletteManager.Instance.TryOpen(PaletteName) == null)
                {
                    // ActualPalette is still null here because PaletteName and ColorMode just
                    // cleared it. The getter therefore creates a fresh linear fallback palette,
                    // and the XML content is then loaded into it.
                    this.ActualPalette.LoadFromXml(st1);
                    this.HasCustomPalette = true;
                }
            }

            Weight = st.GetElementValue(nameof(Weight), DefaultWeight);
            Threshold = st.GetElementValue(nameof(Threshold), DefaultThreshold);

            // This replaces the whole unit storage, and it becomes null when the element is
            // absent. After that, the unit getters return empty text or NaN.
            this.channelUnit = st.GetElement("ChannelUnit");
        }
    }

    /// <summary>
    /// Counts the active flags.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>Number of bits that are set.</returns>
    private static int CountFlags(int value)
    {
        int retValue = 0;
        for (int i = value; i > 0; i >>= 1)
        {
            retValue += (i & 1);
        }
        return retValue;
    }

    /// <summary>
    /// Gets a brush indicating that no color is associated with this channel.
    /// </summary>
    /// <returns>A frozen brush.</returns>
    private System.Windows.Media.Brush GetNoneBrush()
    {
        if (this.noneBrush == null)
        {
            // The drawing is built through the dispatcher and then frozen. Once frozen, the cached
            // brush can be read from any thread. It shows a 10 by 10 white square crossed by a
            // black diagonal.
            DispatchedAction.Invoke(
                () =>
                {
                    var geo0 = new GeometryDrawing();
                    geo0.Geometry = new RectangleGeometry(new Rect(0, 0, 10, 10));
                    geo0.Brush = Brushes.White;
                    var geo1 = new GeometryDrawing();
                    geo1.Geometry = new LineGeometry(new Point(0, 10), new Point(10, 0));
                    geo1.Pen = new Pen(Brushes.Black, 2.0);
                    var group = new DrawingGroup();
                    group.Children.Add(geo0);
                    group.Children.Add(geo1);
                    this.noneBrush = (System.Windows.Media.Brush)new DrawingBrush(group).GetAsFrozen();
                });
        }
        return this.noneBrush;
    }
}
