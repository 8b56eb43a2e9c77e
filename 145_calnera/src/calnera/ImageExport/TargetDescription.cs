/*
 * Describes the target file that ExportJob builds for the writer's Setup call: its XY bounds, Z/T
 * start and extent, channel count, pixel type, name, pixel size and the settings for each channel.
 */
using System.Drawing;

namespace calnera.ImageExport;

public class TargetDescription
{
    public required string Name { get; init; }
    public required Rectangle Bounds { get; init; }
    public required int StartZ { get; init; }
    public required int StartT { get; init; }
    public required int SizeZ { get; init; }
    public required int SizeT { get; init; }
    public required int SizeC { get; init; }
    public required ExportPixelType PixelType { get; init; }
    public required ImageAbstraction.PixelSize PixelSize { get; init; }
    public required ImageAbstraction.ChannelSettings[] ChannelSettings { get; init; }
}
