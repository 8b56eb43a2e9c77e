/*
 * Turns data delivered by a topo reader into an image document. The float path attaches a
 * topography accessor and adds a Gray32Float height map at channel 0, plus an optional Gray8
 * placeholder texture at channel 1. It then sets the height scaling, copies the samples in, and
 * applies X/Y scaling and document metadata. The BGR24 path skips the topography structure and
 * adds a single colour sub-block. Both paths finish in SetNonTopographyRelatedMetadata, which
 * turns meter-based scale factors into distance units through DetermineUnitItem.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Imaging.AccessModel;

namespace Zenlelio.Micro.Imaging.Codecs.Topo
{
  internal abstract class TopoImageCodecBase : ImageCodec
  {
    #region Protected

    protected void InitializeTopoDocument(TopoFormatReaderBase.TopoImageDescription description, float[] data, bool createDummyTexture=true, bool forceHeightUnitToMicroMeters=true)
    {
      // create a new topographic document
      TopographyAccessor topography = new TopographyAccessor();
      ImageDocument imageDocument = this.GetImageDocument();
      imageDocument.DocumentSubType = "Topography";
      topography.Attach(imageDocument);

      // add an empty data-item with given height/width but no depth
      SubsetBounds bounds = new SubsetBounds(description.Width, description.Height) { StartC = 0 };
      // FindId below looks the item up by this same string, so the two must stay equal.
      topography.AddHeightMap(PixelType.Gray32Float, bounds, "Topo document", "#1");
      
      // create image with desired parameters
      TopographyDataItem data1 = topography.Items.FindId("Topo document");
      TopographyHeightMap heightMap = data1.HeightMaps[0];
      ImageAccessor dataAccessor = heightMap.CreateImageAccessor();
      ImageSubBlock subBlock = dataAccessor.FirstPixelSubBlock;

      // after creating height-map (x,y,c=0) also create (x,y,c=1) the texture.
      if (createDummyTexture)
      {
        // Channel 1 gets a Gray8 texture of the same size, and no data is copied into it.
        bounds = new SubsetBounds(description.Width, description.Height) { StartC = 1 };
        topography.AddTexture(PixelType.Gray8, bounds);  // dummy channel
      }

      // set scaling to metadata (before setting data)
      if (!Double.IsNaN(description.ZscaleFactor))
      {
        // By default the heights are rescaled in place in the caller's array to micrometres, and
        // the metadata factor is fixed at 1.0. For example, ZscaleFactor 1e-9 and a raw value of
        // 500 give 500 × 1e-3 = 0.5 µm. The array is read as Width × Height tightly packed rows.
        if (forceHeightUnitToMicroMeters)
        {
          heightMap.Metadata.Scaling.Factor = 1.0;
          heightMap.Metadata.Scaling.Unit = "µm";

          double normalFactor = description.ZscaleFactor * 1e6;
          for (int y = 0; y < description.Height; y++)
          {
            for (int x = 0; x < description.Width; x++)
            {
              float val = data[x + y * description.Width];
              // normalize values to microns           
              data[x + y * description.Width] = (float)(val * normalFactor);
            }
          }
        }
        else
        {
          // Otherwise the samples stay raw and the unit and factor carry the scale. A factor
          // within 1e-8 of 1.0 is stored as exactly 1.0, which absorbs rounding left by the
          // division in DetermineUnitAndFactor.
          var values = DetermineUnitAndFactor(description.ZscaleFactor);

          heightMap.Metadata.Scaling.Unit = values.Item1;
          if (Math.Abs(1.0 - values.Item2) < 1e-8)
          {
            heightMap.Metadata.Scaling.Factor = 1.0;
          }
          else
          {
            heightMap.Metadata.Scaling.Factor = values.Item2;
          }
        }
      }

      // transfer data into image-object
      subBlock.CopyPixelsFromArray(new SubsetBounds(description.Width, description.Height),
                                   Int32Rect.Empty, data, description.Width * 4, 0,
                                   PixelType.Gray32Float, Int32Rect.Empty, Int32Rect.Empty,
                                   BoundsOrigin.Absolute);

      SetNonTopographyRelatedMetadata(description, imageDocument);
    }

    protected void InitializeTopoDocumentBGR24(TopoFormatReaderBase.TopoImageDescription description, byte[] data)
    {
      // create a new generic image document
      ImageDocument imageDocument = this.GetImageDocument();
      
      // create image with desired parameters
      ImageSubBlock subBlock = new ImageSubBlock();
      // The copy below uses a stride of Width × 3 bytes, so rows must be packed with no padding.
      // The block is added to the document only after it has been filled.
      subBlock.Initialize(PixelType.Bgr24, description.Width, description.Height);

      // transfer data into image-object
      subBlock.CopyPixelsFromArray(new SubsetBounds(description.Width, description.Height),
                                   Int32Rect.Empty, data, description.Width * 3, 0,
                                   PixelType.Bgr24, Int32Rect.Empty, Int32Rect.Empty,
                                   BoundsOrigin.Absolute);

      imageDocument.SubBlocks.Add(subBlock);

      SetNonTopographyRelatedMetadata(description, imageDocument);
    }
    #endregion

    #region Private

    /// <summary>
    /// X and Y scaling are written only for axes whose factor is not NaN. Of the metadata items,
    /// only CreationDate (as a DateTime), Author and Comment (as strings) are copied, and each only
    /// when the stored value has that type. Other entries are ignored, and so are values of the
    /// wrong type.
    /// </summary>
    private static void SetNonTopographyRelatedMetadata(TopoFormatReaderBase.TopoImageDescription description, ImageDocument imageDocument)
    {
      if (!Double.IsNaN(description.XscaleFactor))
      {
        imageDocument.Metadata.Scaling[ImageDimension.X] = DetermineUnitItem(description.XscaleFactor);
      }
      if (!Double.IsNaN(description.YscaleFactor))
      {
        imageDocument.Metadata.Scaling[ImageDimension.Y] = DetermineUnitItem(description.YscaleFactor);
      }

      if (description.MetaData != null)
      {
        object tmp;
        if (description.MetaData.TryGetValue(TopoFormatReaderBase.TopoImageDescription.MetadataItem.CreationDate, out tmp) && tmp is DateTime)
        {
          imageDocument.Metadata.Information.Document.CreationDate = (DateTime)tmp;
        }
        if (description.MetaData.TryGetValue(TopoFormatReaderBase.TopoImageDescription.MetadataItem.Author, out tmp) && tmp is string)
        {
          imageDocument.Metadata.Information.Document.Author = (string)tmp;
        }
        if (description.MetaData.TryGetValue(TopoFormatReaderBase.TopoImageDescription.MetadataItem.Comment, out tmp) && tmp is string)
        {
          imageDocument.Metadata.Information.Document.Comment = (string)tmp;
        }
      }
    }

    /// <summary>
    /// Picks the largest unit that the meters-per-pixel value reaches and expresses the value in
    /// it. For example, 2.5e-6 is below 0.001 but at least 1e-6, so it becomes 2.5 µm. Values below
    /// 1e-9, including zero and negatives, fall through to picometres.
    /// </summary>
    private static DistanceUnitItem DetermineUnitItem(double scaleFactorToMeter)
    {
      DistanceUnitItem distanceUnitItem;
      // guess which unit is the best
      if (scaleFactorToMeter > 1.0)
      {
        distanceUnitItem = DistanceUnitItem.FromMeters(scaleFactorToMeter);
        distanceUnitItem.DefaultUnitFormat= "m";
      }
      else if (scaleFactorToMeter >= 0.01)
      {
        distanceUnitItem = DistanceUnitItem.FromCentimeters(scaleFactorToMeter / 0.01);
        distanceUnitItem.DefaultUnitFormat = "cm";
      }
      else if (scaleFactorToMeter >= 0.001)
      {
        distanceUnitItem = DistanceUnitItem.FromMillimeters(scaleFactorToMeter / 0.001);
        distanceUnitItem.DefaultUnitFormat = "mm";
      }
      else if (scaleFactorToMeter >= 1e-6)
      {
        distanceUnitItem = DistanceUnitItem.FromMicrometers(scaleFactorToMeter / 1e-6);
        distanceUnitItem.DefaultUnitFormat = "µm";
      }
      else if (scaleFactorToMeter >= 1e-9)
      {
        distanceUnitItem = DistanceUnitItem.FromNanometers(scaleFactorToMeter / 1e-9);
        distanceUnitItem.DefaultUnitFormat = "nm";
      }
      else
      {
        distanceUnitItem = DistanceUnitItem.FromPicometers(scaleFactorToMeter / 1e-12);
        distanceUnitItem.DefaultUnitFormat = "pm";
      }
      return distanceUnitItem;
    }

    /// <summary>
    /// Returns the unit name and the factor that converts one raw unit into that unit. For example,
    /// 2.5e-7 falls in [1e-9, 1e-6) and yields ("nm", 250). Unlike DetermineUnitItem there is no
    /// centimetre step, so 0.05 gives ("mm", 50).
    /// </summary>
    private static Tuple<string, double> DetermineUnitAndFactor(double scaleFactorToMeter)
    {
      string unit;
      double conversionFactor;
      // guess which unit is the best
      if (scaleFactorToMeter >= 1.0)
      {
        unit= "m";
        conversionFactor = 1.0 ;
      }
      else if (scaleFactorToMeter >= 1e-3 && scaleFactorToMeter < 1.0)
      {
        unit = "mm";
        conversionFactor = 1e-3;
      }
      else if (scaleFactorToMeter >= 1e-6 && scaleFactorToMeter < 1e-3)
      {
        unit = "µm";
        conversionFactor = 1e-6;
      }
      else if (scaleFactorToMeter >= 1e-9 && scaleFactorToMeter < 1e-6)
      {
        unit = "nm";
        conversionFactor = 1e-9;
      }
      else
      {
        unit = "pm";
        conversionFactor = 1e-12;
      }
      double factor = scaleFactorToMeter / conversionFactor;
      return new Tuple<string, double>(unit, factor);
    }
    #endregion
  }
}
