using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;

namespace calnera.browser;

/// <summary>The "Multiformat Exporter" job: runs the exporter's doExport on the document.</summary>
internal class ExportJob : DocumentJob
{
  private readonly MultiformatExporter m_exporter;
  private readonly ExportSettings      m_settings;

  public ExportJob(MultiformatExporter exporter, ExportSettings settings)
    : base(settings.document, false)
  {
    m_exporter = exporter;
    m_settings = settings;
  }

  public override JobResult run(IProgressMonitor monitor)
  {
    return m_exporter.doExport(m_settings, monitor);
  }
}

internal unsafe partial class MultiformatExporter
{
  /// <summary>The image formats of the writer (see WriteMultiformatFile.Io), by extension.</summary>
  private static readonly Dictionary<string, ImageFormat> s_imageFormats = new Dictionary<string, ImageFormat>(StringComparer.OrdinalIgnoreCase)
  {
    { "jpg", ImageFormat.Jpeg },
    { "tif", ImageFormat.Tiff },
    { "bmp", ImageFormat.Bmp },
    { "png", ImageFormat.Png },
  };

  /// <summary>
  /// Writes one 8-bit file per time point and plane of the chosen region (whole image set,
  /// current plane, or the selected object's bounds at the current plane): as a colour image of
  /// the shown channels with the chosen overlays, or one grey image per shown channel. File
  /// names get _T, _Z and _C numbers (one-based) where more than one file is written. Existing
  /// files are kept, replaced or end the export as the overwrite dialog answers.
  /// </summary>
  internal JobResult doExport(ExportSettings settings, IProgressMonitor monitor)
  {
    ViewerContext viewerContext = settings.viewerContext;
    Document      document      = settings.document;
    if (viewerContext == null || document == null || string.IsNullOrEmpty(settings.Filename))
      return JobResult.FAILURE;
    if (settings.Filetype == null || !s_imageFormats.TryGetValue(settings.Filetype, out ImageFormat imageFormat))
      return JobResult.FAILURE;

    StackViewModel stackViewModel = viewerContext.getStackViewModel();
    IImage5D       scope          = stackViewModel?.getScope();
    if (scope == null)
      return JobResult.FAILURE;

    ExportBounds bounds = getExportBounds(settings, stackViewModel, scope);
    if (bounds == null || bounds.SizeX <= 0 || bounds.SizeY <= 0)
      return JobResult.FAILURE;

    int[] channels = stackViewModel.getVisibleChannels().Select(c => (int)c).ToArray();
    if (channels.Length == 0)
      channels = Enumerable.Range(0, scope.Bounds.SizeC).ToArray();
    int[][] images = settings.writeBGRA ? new[] { channels } : channels.Select(c => new[] { c }).ToArray();

    string fileName   = Path.ChangeExtension(settings.Filename, settings.Filetype);
    Rectangle region  = bounds.GetDrawingRect();
    IPixelReaderRGB reader = scope.GetRGB();
    monitor.BeginTask("Multiformat Exporter", bounds.SizeT * bounds.SizeZ * images.Length);

    for (int t = bounds.T1; t <= bounds.T2; t++)
    {
      for (int z = bounds.Z1; z <= bounds.Z2; z++)
      {
        foreach (int[] imageChannels in images)
        {
          if (monitor.IsCanceled)
            return JobResult.ABORTED;

          string suffix = (bounds.SizeT > 1 ? "_T" + (t + 1) : "") + (bounds.SizeZ > 1 ? "_Z" + (z + 1) : "")
                        + (settings.writeBGRA ? "" : "_C" + (imageChannels[0] + 1));
          string target = suffix.Length > 0 ? InsertStringBeforePoint(fileName, suffix) : fileName;

          int answer = checkFileExists(target, document.getFileName());
          if (answer == OverwriteDialog.Cancel)
            return JobResult.ABORTED;
          if (answer == OverwriteDialog.Skip)
          {
            monitor.Worked(1);
            continue;
          }
          if (!checkDiskSize(target, (long)region.Width * region.Height * 3))
            return JobResult.FAILURE;

          using (Bitmap rendered = new Bitmap(region.Width, region.Height, PixelFormat.Format32bppArgb))
          {
            if (!reader.ReadBitmap(scope.Bounds.Bounds2D, region, rendered, t, z, Interpolation.Nearest, imageChannels))
              return JobResult.FAILURE;
            using (Bitmap image = settings.writeBGRA ? toRgb(rendered) : toGrey(rendered))
            {
              if (settings.writeBGRA && settings.overlaySettings != null && settings.overlaySettings.Enabled)
                paintOverlays(settings, stackViewModel, scope, region, z, t, image);
              image.Save(target, imageFormat);
            }
          }
          monitor.Worked(1);
        }
      }
    }
    monitor.Done();
    return JobResult.SUCCESS;
  }

  /// <summary>
  /// Region 1: the whole image set; 2: the current plane and time point; 3: the bounds of the
  /// first selected object at the current plane and time point. Null when nothing fits.
  /// </summary>
  private static ExportBounds getExportBounds(ExportSettings settings, StackViewModel stackViewModel, IImage5D scope)
  {
    Rectangle xy = scope.Bounds.Bounds2D;
    var bounds = new ExportBounds
    {
      X1 = xy.Left, X2 = xy.Right - 1, Y1 = xy.Top, Y2 = xy.Bottom - 1,
      Z1 = (int)stackViewModel.getPlane(), Z2 = (int)stackViewModel.getPlane(),
      T1 = (int)stackViewModel.getTick(), T2 = (int)stackViewModel.getTick(),
      Scope = scope,
    };
    switch (settings.selectedRegion)
    {
      case 1:
        bounds.Z1 = 0; bounds.Z2 = scope.Bounds.SizeZ - 1;
        bounds.T1 = 0; bounds.T2 = scope.Bounds.SizeT - 1;
        return bounds;
      case 2:
        return bounds;
      case 3:
        long selected = stackViewModel.getViewSelection().GetFirst();
        if (selected < 0)
          return null;
        using (IObjectStoreCommands commands = DocumentObjectStore.GetStore(settings.document, stackViewModel.ObjectSettings.UseAnalysis).CreateCommands())
        {
          StorageObject storageObject = commands.GetObject(selected);
          if (storageObject == null)
            return null;
          ObjectBounds objectBounds = storageObject.Bounds;
          bounds.X1 = Math.Max(xy.Left, objectBounds.X1);
          bounds.X2 = Math.Min(xy.Right - 1, objectBounds.X2);
          bounds.Y1 = Math.Max(xy.Top, objectBounds.Y1);
          bounds.Y2 = Math.Min(xy.Bottom - 1, objectBounds.Y2);
          return bounds;
        }
      default:
        return null;
    }
  }

  private static Bitmap toRgb(Bitmap rendered)
  {
    var rgb = new Bitmap(rendered.Width, rendered.Height, PixelFormat.Format24bppRgb);
    using (Graphics g = Graphics.FromImage(rgb))
    {
      g.Clear(Color.Black);
      g.DrawImageUnscaled(rendered, 0, 0);
    }
    return rgb;
  }

  /// <summary>One channel as grey: the brightest of its rendered colour components.</summary>
  private static Bitmap toGrey(Bitmap rendered)
  {
    var grey = new Bitmap(rendered.Width, rendered.Height, PixelFormat.Format24bppRgb);
    for (int y = 0; y < rendered.Height; y++)
      for (int x = 0; x < rendered.Width; x++)
      {
        Color c = rendered.GetPixel(x, y);
        int v = Math.Max(c.R, Math.Max(c.G, c.B));
        grey.SetPixel(x, y, Color.FromArgb(v, v, v));
      }
    return grey;
  }

  private static void paintOverlays(ExportSettings settings, StackViewModel stackViewModel, IImage5D scope, Rectangle region, int z, int t, Bitmap image)
  {
    OverlaySettings overlay = settings.overlaySettings;
    var imageRect = new Rectangle(Point.Empty, image.Size);
    using (Graphics g = Graphics.FromImage(image))
    {
      if (overlay.useObjects)
        OverlayPainter.PaintObjects(settings.document, stackViewModel.ObjectSettings.UseAnalysis, scope, z, t, region, 1.0, 1.0, region.Location, g);
      OverlayPainter.PaintText(scope, overlay, (uint)z, (uint)t, settings.writeBGRA ? -1 : 0, g, imageRect);
      if (overlay.useMeasureBar)
      {
        Rectangle stack = scope.Bounds.Bounds2D;
        stack.Offset(-region.X, -region.Y);
        new MeasurePainter(settings.viewerContext, g, stack, imageRect, 1.0, 1.0);
      }
    }
  }
}
