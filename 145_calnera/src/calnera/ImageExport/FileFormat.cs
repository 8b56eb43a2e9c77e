/*
 * ExportSettings holds the choices for one export: source document, image ID, region, channels,
 * mappings, output format and target file. FileFormat describes an output format and creates a new
 * writer through CreateWriter, which FileFormat<WriterType> implements by calling the writer's
 * parameterless constructor.
 */
using System;
using System.Drawing;

namespace calnera.ImageExport;

public class ExportSettings
{
    public required FileFormat FileFormat { get; set; }
    public string? TargetFileName { get; set; }
    public required browser.Document Document { get; set; }
    public required string ImageId { get; set; }
    /// <summary>
    /// When null, ExportJob.run fills this with every channel index of the source image, from 0 up
    /// to its SizeC.
    /// </summary>
    public int[]? Channels { get; set; }
    public required Region SourceRegion { get; set; }
    public bool AsRgb { get; set; }
    public Func<string?, OverwriteOptions>? OverwriteCallback { get; set; }

    /// <summary>
    /// When null, each Z/T plane of SourceRegion is mapped onto a target plane whose XY starts at
    /// 0,0; when set, the target bounds and Z/T range are taken as the union of the mapped targets.
    /// </summary>
    public System.Collections.Generic.IEnumerable<objectstore.features.ExportMapping>? Mappings { get; set; }
}

public abstract class FileFormat
{
    public abstract IExportTarget CreateWriter();

    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Extension { get; set; }
    public bool SupportsRgb { get; set; }
    public bool IsStructured { get; set; }
    /// <summary>
    /// When set, planes are written in tiles of this size, and the tiles are clipped at the right
    /// and bottom edges; when null, planes are written as horizontal strips of whole rows.
    /// </summary>
    public Size? TileSize { get; set; }

    public override string? ToString()
    {
        return Name;
    }

    /// <summary>
    /// Each access builds a new instance, so changing one returned object does not affect later
    /// reads.
    /// </summary>
    public static FileFormat CZI => new FileFormat<CziExportTarget>
    {
        Name = "CZI file",
        Extension = "czi",
        Id = "CziFile",
        IsStructured = true,
        TileSize = new Size(1024, 1024)
    };
    public static FileFormat OME_TIFF => new FileFormat<OmeTiffExportTarget>
    {
        Name = "OME TIFF file",
        Extension = "ome.tiff",
        Id = "OmeTiffFile",
        IsStructured = true,
    };
    public static FileFormat TIFF => new FileFormat<TiffExportTarget>
    {
        Name = "Multiple TIFF files",
        Extension = "tiff",
        Id = "MultipleTiffFiles",
    };
    /// <summary>
    /// This differs from TIFF only by SupportsRgb; the Name and Id values are the same.
    /// </summary>
    public static FileFormat TIFF_RGB => new FileFormat<TiffExportTarget>
    {
        Name = "Multiple TIFF files",
        Extension = "tiff",
        Id = "MultipleTiffFiles",
        SupportsRgb = true,
    };

}

public class FileFormat<WriterType> : FileFormat
    where WriterType : IExportTarget, new()
{

    public override IExportTarget CreateWriter()
    {
        return new WriterType();
    }
}
