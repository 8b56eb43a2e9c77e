using System;
using System.Linq;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace calnera.ImageAbstraction.Czi;

/// <summary>
/// One image of a CZI container: the sub-blocks of one Image5dDimensions group, reached through an
/// accessor of the container's document. It hands out its own pixel readers and writers.
/// </summary>
public class CziImage5D : IImage5D, IPixelAccessorFactory
{
    private readonly CziImageContainer container;

    internal CziImage5D(CziImageContainer container, string id, long numericId, ImageAccessor accessor, bool extendedPixelTypeSupport)
    {
        this.container = container ?? throw new ArgumentNullException(nameof(container));
        Id = id;
        NumericId = numericId;
        Accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
        ExtendedPixelTypeSupport = extendedPixelTypeSupport;
    }

    public string Id { get; }

    public long NumericId { get; }

    public string Name => CziImage5DName.ComputeName(Image5dDimensions.FromSubsetBounds(SubsetBounds));

    public string DimensionMapping => Name;

    public IImageContainer Container => container;

    internal ImageAccessor Accessor { get; private set; }

    internal SubsetBounds SubsetBounds => Accessor.Bounds;

    internal bool ExtendedPixelTypeSupport { get; }

    internal bool UsesChannelSpecificPixelType { get; init; }

    private ImageDocument Document => container.ImageDocument;

    private CziTimeInfo TimeInfo => new CziTimeInfo(Document.Metadata, Bounds.T, Bounds.SizeT);

    public PixelBounds Bounds => CziConvert.ConvertBounds(SubsetBounds);

    public PixelType PixelType => CziConvert.ConvertPixelType(Accessor.PixelType, ExtendedPixelTypeSupport);

    public PixelSize PixelSize => CziPixelSizeInfo.GetPixelSize(Document);

    public void SetPixelSize(PixelSize pixelSize) => CziPixelSizeInfo.SetPixelSize(Document, pixelSize);

    /// <summary>
    /// The document grew (a writer added sub-blocks): the accessor is made again over the same
    /// sub-blocks with the new extent, as the container makes it.
    /// </summary>
    internal void UpdateAccessorBounds()
    {
        ImageSubBlockCollection subBlocks = Accessor.GetAllSubBlocks();
        if (!ReferenceEquals(subBlocks, Document.SubBlocks))
        {
            var accessor = new ImageAccessor(subBlocks, subBlocks.Bounds);
            accessor.SetContainerImageReference(Document);
            Accessor = accessor;
            return;
        }

        SubsetBounds bounds = Accessor.Bounds.Clone();
        SubsetBounds documentBounds = Document.Bounds;
        bounds.StartX = documentBounds.StartX;
        bounds.SizeX = documentBounds.SizeX;
        bounds.StartY = documentBounds.StartY;
        bounds.SizeY = documentBounds.SizeY;
        Accessor = Document.CreateAccessor(bounds);
    }

    public ChannelSettings GetChannelSettings(int c)
    {
        var channels = Document.Metadata.DisplaySetting.Channels;
        if (c < 0 || c >= channels.Count)
        {
            return null;
        }

        ChannelSetting cziSetting = channels[c];
        var settings = new ChannelSettings
        {
            Name = cziSetting.Name,
            Gamma = (float)cziSetting.Gamma,
            UseGradationCurve = cziSetting.IsSplineMode,
        };
        settings.SetRange(cziSetting.Low, cziSetting.High);
        if (cziSetting.ColorMode == ChannelColorModes.Palette)
        {
            settings.ApplyPalette(cziSetting.ActualPalette);
        }
        else
        {
            settings.ApplyColor(cziSetting.Color);
        }
        settings.ApplySplineCurve(cziSetting.IsSplineMode ? cziSetting.SplinePoints : null);
        return settings;
    }

    public void SetChannelSettings(int c, ChannelSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ChannelSetting cziSetting = Document.Metadata.DisplaySetting.Channels[c];
        cziSetting.Gamma = settings.Gamma;
        if (settings.Gradient != null)
        {
            cziSetting.ApplyGradient(settings.Gradient, () => container.GetBuiltInPaletteName(settings.Gradient));
        }
        cziSetting.IsSplineMode = settings.UseGradationCurve;
        cziSetting.ApplyGradationCurve(settings.UseGradationCurve ? settings.GradationCurvePoints : null);
        Document.IsMetadataModified = true;
    }

    /// <summary>
    /// Without time metadata, or with an interval instead of a list of time stamps, the frames are
    /// equidistant.
    /// </summary>
    public bool HasEquidistantTime
    {
        get
        {
            var dimensions = NullableMetadata.TryGetDimensions(NullableMetadata.TryGetImage(Document.Metadata.Information));
            return dimensions?.HasT != true || dimensions.T.Positions is not { HasInterval: false, HasValidData: true };
        }
    }

    public DateTime GetStartTime() => TimeInfo.GetStartTime();

    public void SetStartTime(DateTime dateTime) => TimeInfo.SetStartTime(dateTime);

    public TimeSpan GetTime(int t) => TimeInfo.GetTime(t);

    public void SetTime(int t, TimeSpan timespan) => TimeInfo.SetTime(t, timespan);

    public TimeSpan GetEquidistantTime() => TimeInfo.GetEquidistantTime();

    public void SetEquidistantTime(TimeSpan duration) => TimeInfo.SetEquidistantTime(duration);

    public int GetSizeZ(int t) => Bounds.SizeZ;

    public IPixelReader2D GetReader() => new CziPixelReader2D(Accessor, container.Cache, UsesChannelSpecificPixelType);

    public IPixelWriter2D GetWriter() => new CziPixelWriter2D(this, container.Cache);

    public IPixelReaderRGB GetReaderRgb() => new CziPixelReader2D(Accessor, container.Cache, UsesChannelSpecificPixelType);

    public bool Equals(IImage5D other) =>
        other is CziImage5D image && ReferenceEquals(image.container, container) && image.NumericId == NumericId;

    public override bool Equals(object obj) => Equals(obj as IImage5D);

    public override int GetHashCode() => HashCode.Combine(container, NumericId);

    public override string ToString() => Name;
}
