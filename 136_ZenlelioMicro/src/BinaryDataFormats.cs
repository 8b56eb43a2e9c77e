namespace Zenlelio.Micro {
  /// <summary>
  /// These are the values stored in DataFormat. Changing a value breaks matching against existing
  /// attachments.
  /// </summary>
  public static class BinaryDataFormats {
    /// <summary>
    /// BinaryData-format for ZENLELIO evaluation-module meta data.
    /// </summary>
    public static readonly string CzEvl = "CZEVL";

    /// <summary>
    /// BinaryData-format for ZENLELIO time-module meta data.
    /// </summary>
    public static readonly string CzTims = "CZTIMS";

    /// <summary>
    /// BinaryData-format for ZENLELIO Z-Stack-module meta data.
    /// </summary>
    public static readonly string CzFoc = "CZFOC";

    /// <summary>
    /// BinaryData-format for ZENLELIO Multi-Track-module meta data.
    /// </summary>
    public static readonly string CzHws = "CZHWS";

    /// <summary>
    /// BinaryData-format for the channel experimenting view.
    /// </summary>
    public static readonly string CzExp = "CZEXP";

    /// <summary>
    /// BinaryData-format for a CZ custom LUT for indexed pixel formats.
    /// </summary>
    public static readonly string CzLut = "CZLUT";

    /// <summary>
    /// BinaryData-format for ZENLELIO Automatic Mosaic-module meta data.
    /// </summary>
    public static readonly string CzPml = "CZPML";

    /// <summary>
    /// BinaryData-format for ZENLELIO MosaicsView temporary data.
    /// </summary>
    public static readonly string CzMvm = "CZMVM";

    /// <summary>
    /// BinaryData-format for ZENLELIO FibeR module data.
    /// </summary>
    public static readonly string CzFbmx = "CZFBMX";
    /// <summary>
    /// Uncompressed binary pixel data.
    /// </summary>
    public static readonly string Pixels = "Pixels";

    /// <summary>
    /// Format tag for the Analyzer2dResult attachment data.
    /// </summary>
    public static readonly string Analyzer2dResult = "Analyzer2dResult";

    /// <summary>
    /// BinaryData-format indicating that the attachment contains binary data of unknown format.
    /// </summary>
    public static readonly string Binary = "BINARY";

    /// <summary>
    /// BinaryData-format indicating that the attachment contains binary data in ZENLELIO raw data format.
    /// </summary>
    public static readonly string ZisRaw = "ZISRAW";

    /// <summary>
    /// BinaryData-format indicating that the attachment contains binary data of ZIP format.
    /// </summary>
    public static readonly string Zip = "ZIP";

    /// <summary>
    /// BinaryData-format indicating that the attachment contains binary data of JPEG format.
    /// </summary>
    public static readonly string Jpg = "JPG";

    /// <summary>
    /// BinaryData-format indicating that the attachment contains binary data of PNG format.
    /// </summary>
    public static readonly string Png = "PNG";

    /// <summary>
    /// BinaryData-format indicating that the attachment contains binary data of Bitmap format.
    /// </summary>
    public static readonly string Bmp = "BMP";

    /// <summary>
    /// BinaryData-format indicating that the attachment contains binary data of XML format.
    /// </summary>
    public static readonly string Xml = "XML";

    /// <summary>
    /// CZI image format.
    /// </summary>
    public static readonly string Czi = "CZI";
  }
}
