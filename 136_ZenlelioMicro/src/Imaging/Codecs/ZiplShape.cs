/*
 * Reads and writes one shape record as a sequence of tokens on an OleStream: a key, a fixed-layout
 * binary attribute block, a run of string and integer tokens, a binary array of double point
 * pairs, and a trailing features string. The attribute block stores the shape code in the
 * ZvplShapeType numbering, so ReadFromOleStream converts it with Zv2ZiShapeType and
 * WriteToOleStream converts it back with Zi2ZvShapeType. On read, the low 16 bits of the leading
 * size token select a repair that expands older rectangle-like shapes into a closed five-point
 * outline. The public fields hold the decoded state between the two calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Zenlelio.Micro.Win32.Storage;


namespace Zenlelio.Micro.Imaging.Codecs
{
	/// <summary>
	/// ZiplShape differs from the TSS Shape structure. The methods of this class are used for serialization/deserialization only.
	/// </summary>
	internal class ZiplShape: IOleSerializable
	{
		#region Enums

		///
		public enum ZiplShapeType
		{
			AbsoluteFocusPosition = 52,
			AcquisitionTime = 29,
			Angle3 = 10,
			Angle4 = 11,
			Caliper = 4,
			Caliper2 = 5,
			Caliper3 = 6,
			Caliper4 = 54,
			Calipers = 7,
			Calipers2 = 8,
			Calipers4 = 55,
			Circle = 12,
			Circle2 = 13,
			Circle3 = 14,
			Ellipse = 18,
			ExposureTime = 30,
			Line = 3,
			Line2 = 28,
			MeasAngle3 = 266,
			MeasAngle4 = 267,
			MeasCaliper = 260,
			MeasCaliper2 = 261,
			MeasCaliper3 = 262,
			MeasCaliper4 = 310,
			MeasCalipers = 263,
			MeasCalipers2 = 264,
			MeasCalipers4 = 311,
			MeasCircle = 268,
			MeasCircle2 = 269,
			MeasCircle3 = 270,
			MeasEllipse = 274,
			MeasLine = 259,
			MeasLine2 = 284,
			MeasPoint = 257,
			MeasPoints = 258,
			MeasPolygon = 276,
			MeasPolygon2 = 279,
			MeasPolygonSpline = 277,
			MeasPolyline = 271,
			MeasPolylineSpline = 272,
			MeasRectangle = 273,
			MeasRectangle2 = 275,
			MultiChannelName = 31,
			Point = 1,
			Points = 2,
			Polygon = 20,
			Polygon2 = 23,
			PolygonSpline = 21,
			Polyline = 15,
			PolylineSpline = 16,
			Rectangle = 17,
			Rectangle2 = 19,
			Region = 4096,
			RelativeFocusPosition = 53,
			RelativeTime = 51,
			Scalebar = 9,
			Text = 22,
			Text2 = 24,
			RectangleLUT = 32,
			/// <summary> Combines multiple features into one shape. (Matrix, Report Picture)</summary>
			_AddFeatures = 0x0100,
			_Points = 27,
			_Polygons = 25,
			/// <summary>
			/// Keeps only the low byte, which drops the 0x100 measurement offset. GetShapeSubType
			/// uses it.
			/// </summary>
			_SubTypeMask = 0x00FF,
			_Texts = 26,
			_TypeMask = 0xFF << 12,
			_3DBox = 58,
			_3DCenter = 59,
			_3DContour = 57,
			_3DTexts = 0x3C,
			_3DTriangles = 0x38,
		}

	  /// <summary>
    /// Shape Subtype definitions. Note that shape types must have unique values, therefore dont use
    /// a strict "inheritance" pattern, such as PolygonSpline = Polygon + 1, PolygonSpline + Filled etc.
    /// </summary>
    internal enum ZvplShapeType
    {
	  /// <summary>
	  /// The numbering differs from ZiplShapeType: Point is 0 here and 1 there. The mapping
	  /// switches cover every member.
	  /// </summary>
	  Point=0,
	  Points,
	  Line,
      Caliper,
	  Caliper2,
      Caliper3,
	  Caliper4,
	  Angle3,
	  Angle4,
      Circle,
      Scalebar,
      Caliper5Text,
	  Polyline,
	  Rectangle,
	  Rectangle2,
	  Ellipse,
	  Polygon,
	  Text,
	  Caliper5,
	  PolylineSpline,
	  PolygonSpline,
	  RectangleLUT,

	  /// <summary>
	  /// The measurement block has no fixed offset from the plain values. MeasLine is 34 while Line
	  /// is 2 (a gap of 32), but MeasPolyline is 42 while Polyline is 12 (a gap of 30), because
	  /// Scalebar has no Meas twin. Conversions must therefore go through the explicit switches.
	  /// </summary>
	  MeasPoint = 32,
	  MeasPoints,
	  MeasLine,
      MeasCaliper,
	  MeasCaliper2,
      MeasCaliper3,
	  MeasCaliper4,
	  MeasAngle3,
	  MeasAngle4,
      MeasCircle,
	  MeasPolyline,
	  MeasRectangle,
	  MeasRectangle2,
	  MeasEllipse,
	  MeasPolygon,
	  MeasCaliper5Text,
	  MeasCaliper5,
	  MeasPolylineSpline,
	  MeasPolygonSpline,
    }
	#endregion


	#region Members
	/// <summary>
	/// Between SetAttributesFromAttributeBlob and the end of ReadFromOleStream this holds a
	/// ZvplShapeType number. Afterwards it holds the full ZiplShapeType code.
	/// </summary>
	public ZiplShapeType ShapeSubType;
	public int ShapeConstructionMode;
	/// <summary>
	/// After ReadFromOleStream this is the low byte of ShapeSubType, not the value stored in the
	/// blob.
	/// </summary>
	public ZiplShapeType ShapeType;
	public int ScaleMode;
	public int BackStyle;
	public UInt32 BackColor;
	public UInt32 ForeColor;
	public UInt32 FillColor;
	public UInt32 TextColor;
	public UInt32 DrawColor;
	public int DrawWidth;
	public int DrawStyle;
	public int FillStyle;
	public int SpecialEffect;
	public int FontStrikeout;
	public int FontWeight;
	public int FontSize;
	public int FontItalic;
	public int FontUnderline;
	public int TextStyle;
	public int PictureAlignment;
	public int Flags;
	public int ParentID;
	public int DecimalPlaces;
	public int FormFeed;
	public int CanGrow;
	public int CanShrink;
    public int Count;
	public int dyText;
	public int MarkerType;
	public int MarkerSize;
	public int MarkerLocation;
	public UInt16 vbShowSourceTagName;
	public int FontCharset;

	public string DrawFeatures;
	public string Text;
	public string InputMethod;
	public int SourceTagId;
	public string SourceName;
	public string PredefinedStrings;
	public string FontName;
	public string Name;
	public int HandleSize2;
	/// <summary>
	/// Clamped by SetPointsFromPointsArray to the number of whole 16-byte pairs available.
	/// WriteToOleStream writes at most Points.Length pairs.
	/// </summary>
	public int PointCount;
	public Point[] Points;
	public string Features;
	/// <summary>
	/// Structure size read from offset 0 of the attribute blob. It decides whether the fields at
	/// offsets 148 and 152 are present.
	/// </summary>
	private int m_cbStruct;
	#endregion


	#region Methods

	public void ReadFromOleStream(OleStream stream, OleStorage parentStorage)
	{
	  // Only the low 16 bits are used, as the format version that decides the point repair below.
	  int cb = stream.ReadIntegerToken();
	  stream.ReadStringToken(); //Key

	  // The cast throws InvalidCastException when the token holds anything other than a byte
	  // array.
	  byte[] temp = (byte[])stream.ReadObjectToken();
	  SetAttributesFromAttributeBlob(temp);

	  DrawFeatures = stream.ReadStringToken();
	  Text = stream.ReadStringToken();
	  InputMethod = stream.ReadStringToken();
	  SourceTagId = stream.ReadIntegerToken();
	  SourceName = stream.ReadStringToken();
	  PredefinedStrings = stream.ReadStringToken();
	  FontName = stream.ReadStringToken();
	  Name = stream.ReadStringToken();
	  stream.ReadObjectToken(); //HANDLE

	  HandleSize2 = stream.ReadIntegerToken();
	  PointCount = stream.ReadIntegerToken();
	  // A null array leaves Points and PointCount as they were.
	  byte[] pointsarray = (byte[])stream.ReadObjectToken();
	  SetPointsFromPointsArray(pointsarray);

	  /// <summary>
	  /// Workaround for ZEN bug up to V2.0: ZEN doesn't consider shorten AutoExposure shapes.
	  /// </summary>
	  ushort version = (ushort)(cb & 0xFFFF);
	  // Versions below 8200 are treated as holding only two opposite corners. Version 8200 is
	  // treated as holding four corners without the closing point. Later versions are read
	  // unchanged.
	  if (version < 8200)
	  {
		// ShapeSubType still holds the ZvplShapeType number here, so it is converted only for this
		// test and the field itself is left as it is.
		switch (Zv2ZiShapeType((ZvplShapeType)ShapeSubType))
		{
		  case ZiplShapeType.Rectangle:
		  case ZiplShapeType.Ellipse:
		  case ZiplShapeType.Text:
		  case ZiplShapeType.AcquisitionTime:
		  case ZiplShapeType.ExposureTime:
		  case ZiplShapeType.MultiChannelName:
		  case ZiplShapeType.RelativeTime:
		  case ZiplShapeType.AbsoluteFocusPosition:
		  case ZiplShapeType.RelativeFocusPosition:
			// Assumes two stored corners, so the array grows to 5 entries. For example, Start
			// (1,2) and End (5,8) become (1,2), (5,2), (5,8), (1,8), (1,2), a closed outline
			// traced corner to corner.
			Point[] arPoint = new Point[PointCount + 3];
			Points.CopyTo(arPoint, 0);
			Points = arPoint;
			Point Start = Points[0];
			Point End = Points[1];
			Points[0] = Start;
			Points[1] = new Point(End.X, Start.Y);
			Points[2] = End;
			Points[3] = new Point(Start.X, End.Y);
			Points[4] = Start;
			PointCount = 5;
			break;
		  default:
			break;
		}
      }
	  else if (version < 8201)
	  {
		switch (Zv2ZiShapeType((ZvplShapeType)ShapeSubType))
		{
		  case ZiplShapeType.Rectangle:
		  case ZiplShapeType.Ellipse:
		  case ZiplShapeType.Text:
		  case ZiplShapeType.AcquisitionTime:
		  case ZiplShapeType.ExposureTime:
		  case ZiplShapeType.MultiChannelName:
		  case ZiplShapeType.RelativeTime:
		  case ZiplShapeType.AbsoluteFocusPosition:
		  case ZiplShapeType.RelativeFocusPosition:
			// Assumes four stored corners, so one extra slot receives a copy of the first point to
			// close the outline.
			Point[] arPoint = new Point[PointCount + 1];
			Points.CopyTo(arPoint, 0);
			Points = arPoint;
			Points[4] = Points[0];
			PointCount = 5;
			break;
		  default:
			break;
		}
      }

	  Features = stream.ReadStringToken();

	  // The attribute blob stores the sub type in the ZvplShapeType numbering. The field is converted
	  // after the point repair, and ShapeType is then derived from the converted value, so
	  // the stored ShapeType is overwritten.
	  ShapeSubType = Zv2ZiShapeType((ZvplShapeType)ShapeSubType);
	  // For example, MeasCircle2 269 (0x10D) masks to 13, which is Circle2.
	  ShapeType = GetShapeSubType(ShapeSubType);
	}

	private void SetPointsFromPointsArray(byte[] pointsarray)
	{
	  this.SetPointsFromPointsArray(PointCount, pointsarray);
	}

	///
	public void SetPointsFromPointsArray(int pointCount, byte[] pointsarray)
	{
	  if (pointsarray != null)
	  {
		// Each point takes 16 bytes, so a short array limits the count. For example, a request for
		// 5 points with 72 bytes gives 72/16 = 4 points, and the trailing 8 bytes are ignored.
		this.PointCount = Math.Min(pointCount, pointsarray.GetLength(0) / 16);
		this.Points = new Point[PointCount];
		for (int i = 0; i < PointCount; i++)
		{
		  // Point is a struct, but array elements are variables, so X and Y are set in place. Both
		  // doubles are read in the platform's byte order: X at 16*i and Y at 16*i+8.
		  Points[i].X = BitConverter.ToDouble(pointsarray, 16 * i);
		  Points[i].Y = BitConverter.ToDouble(pointsarray, 16 * i + 8);
		}
	  }
	}

	///
	public void SetAttributesFromAttributeBlob(byte[] blob)
	{
	  // The blob must hold at least 148 bytes, or the fixed-offset reads throw ArgumentException.
	  // Offsets 16 to 31 are not read.
	  m_cbStruct = BitConverter.ToInt32(blob, 0);
	  ShapeSubType = (ZiplShapeType)BitConverter.ToInt32(blob, 4);
	  ShapeConstructionMode = BitConverter.ToInt32(blob, 8);
	  ShapeType = (ZiplShapeType)BitConverter.ToInt32(blob, 12);
	  ScaleMode = BitConverter.ToInt32(blob, 32);
	  BackStyle = BitConverter.ToInt32(blob, 36);
	  BackColor = BitConverter.ToUInt32(blob, 40);
	  ForeColor = BitConverter.ToUInt32(blob, 44);
	  FillColor = BitConverter.ToUInt32(blob, 48);
	  TextColor = BitConverter.ToUInt32(blob, 52);
	  DrawColor = BitConverter.ToUInt32(blob, 56);
	  DrawWidth = BitConverter.ToInt32(blob, 60);
	  DrawStyle = BitConverter.ToInt32(blob, 64);
	  FillStyle = BitConverter.ToInt32(blob, 68);
	  SpecialEffect = BitConverter.ToInt32(blob, 72);
	  FontStrikeout = BitConverter.ToInt32(blob, 76);
	  FontWeight = BitConverter.ToInt32(blob, 80);
	  FontSize = BitConverter.ToInt32(blob, 84);
	  FontItalic = BitConverter.ToInt32(blob, 88);
	  FontUnderline = BitConverter.ToInt32(blob, 92);
	  TextStyle = BitConverter.ToInt32(blob, 96);
	  PictureAlignment = BitConverter.ToInt32(blob, 100);
	  Flags = BitConverter.ToInt32(blob, 104);
	  ParentID = BitConverter.ToInt32(blob, 108);
	  DecimalPlaces = BitConverter.ToInt32(blob, 112);
	  FormFeed = BitConverter.ToInt32(blob, 116);
	  CanGrow = BitConverter.ToInt32(blob, 120);
	  CanShrink = BitConverter.ToInt32(blob, 124);
	  Count = BitConverter.ToInt32(blob, 128);
	  dyText = BitConverter.ToInt32(blob, 132);
	  MarkerType = BitConverter.ToInt32(blob, 136);
	  MarkerSize = BitConverter.ToInt32(blob, 140);
	  MarkerLocation = BitConverter.ToInt32(blob, 144);

	  // Shorter structures leave vbShowSourceTagName and FontCharset at their previous values.
	  if (m_cbStruct >= 150)
	  {
		vbShowSourceTagName = BitConverter.ToUInt16(blob, 148);
	  }

	  if (m_cbStruct >= 156)
	  {
		FontCharset = BitConverter.ToInt32(blob, 152);
	  }
	}

	public int WriteToOleStream(OleStream stream, OleStorage parentStorage)
	{
	  int size = stream.WriteIntegerToken(0x1000116B); //cb
	  size += stream.WriteStringToken("key");

	  // Offset 12 is written as zero. ReadFromOleStream recomputes ShapeType from the sub type
	  // anyway, so the stored value there is not used on reading.
	  int sizeheader = 0;
	  byte[] data;
	  // The blob holds the ZvplShapeType numbering, which is what ReadFromOleStream expects to
	  // convert back.
	  int shapeType = (int)Zi2ZvShapeType(ShapeSubType);
	  MemoryStream ms = new MemoryStream();
	  BinaryWriter bw = new BinaryWriter(ms);

	  // Seeking past the end of a MemoryStream and then writing fills the gap with zeros. Offsets
	  // 8 to 11 and 16 to 31, which get no write, therefore come out as zero.
	  bw.Seek(0, SeekOrigin.Begin);
	  // With a structure size of 156, the reader's checks for 150 and 156 both pass, so
	  // vbShowSourceTagName and FontCharset are read back.
	  bw.Write(156);
	  bw.Seek(4, SeekOrigin.Begin);
	  bw.Write(shapeType);
	  bw.Seek(12, SeekOrigin.Begin);
	  bw.Write(sizeheader);
	  bw.Seek(32, SeekOrigin.Begin);
	  bw.Write(ScaleMode);
	  bw.Seek(36, SeekOrigin.Begin);
	  bw.Write(BackStyle);
	  bw.Seek(40, SeekOrigin.Begin);
	  // The cast keeps the bit pattern, so ToUInt32 on read restores the same colour value.
	  bw.Write((int)BackColor);
	  bw.Seek(44, SeekOrigin.Begin);
	  bw.Write((int)ForeColor);
	  bw.Seek(48, SeekOrigin.Begin);
	  bw.Write((int)FillColor);
	  bw.Seek(52, SeekOrigin.Begin);
	  bw.Write((int)TextColor);
	  bw.Seek(56, SeekOrigin.Begin);
	  bw.Write((int)DrawColor);
	  bw.Seek(60, SeekOrigin.Begin);
	  bw.Write(DrawWidth);
	  bw.Seek(64, SeekOrigin.Begin);
	  bw.Write(DrawStyle);
	  bw.Seek(68, SeekOrigin.Begin);
	  bw.Write(FillStyle);
	  bw.Seek(72, SeekOrigin.Begin);
	  bw.Write(SpecialEffect);
	  bw.Seek(76, SeekOrigin.Begin);
	  bw.Write(FontStrikeout);
	  bw.Seek(80, SeekOrigin.Begin);
	  bw.Write(FontWeight);
	  bw.Seek(84, SeekOrigin.Begin);
	  bw.Write(FontSize);
	  bw.Seek(88, SeekOrigin.Begin);
	  bw.Write(FontItalic);
	  bw.Seek(92, SeekOrigin.Begin);
	  bw.Write(FontUnderline);
	  bw.Seek(96, SeekOrigin.Begin);
	  bw.Write(TextStyle);
	  bw.Seek(100, SeekOrigin.Begin);
	  bw.Write(PictureAlignment);
	  bw.Seek(104, SeekOrigin.Begin);
	  bw.Write(Flags);
	  bw.Seek(108, SeekOrigin.Begin);
	  bw.Write(ParentID);
	  bw.Seek(112, SeekOrigin.Begin);
	  bw.Write(DecimalPlaces);
	  bw.Seek(116, SeekOrigin.Begin);
	  bw.Write(FormFeed);
	  bw.Seek(120, SeekOrigin.Begin);
	  bw.Write(CanGrow);
	  bw.Seek(124, SeekOrigin.Begin);
	  bw.Write(CanShrink);
	  bw.Seek(128, SeekOrigin.Begin);
	  bw.Write(Count);
	  bw.Seek(132, SeekOrigin.Begin);
	  bw.Write(dyText);
	  bw.Seek(136, SeekOrigin.Begin);
	  bw.Write(MarkerType);
	  bw.Seek(140, SeekOrigin.Begin);
	  bw.Write(MarkerSize);
	  bw.Seek(144, SeekOrigin.Begin);
	  bw.Write(MarkerLocation);
	  bw.Seek(148, SeekOrigin.Begin);
	  // This writes only 2 bytes, so offsets 150 and 151 are zero-filled by the next seek.
	  bw.Write(vbShowSourceTagName);
	  bw.Seek(152, SeekOrigin.Begin);
	  bw.Write(FontCharset);
	  bw.Seek(156, SeekOrigin.Begin);
	  // After this write the array is 160 bytes long, while 156 is passed as the length below.
	  bw.Write(0); // Attr_Reserved_SL
	  bw.Flush();

	  byte[] buffer = ms.ToArray();
	  bw.Close();

	  size += stream.WriteBinaryToken(buffer, 156);
	  size += stream.WriteStringToken(DrawFeatures);
	  size += stream.WriteStringToken(Text);
	  size += stream.WriteStringToken(InputMethod);
	  size += stream.WriteIntegerToken(SourceTagId);
	  size += stream.WriteStringToken(SourceName);
	  size += stream.WriteStringToken(PredefinedStrings);
	  size += stream.WriteStringToken(FontName);
	  size += stream.WriteStringToken(Name);
	  size += stream.WriteStringToken(null); //HANDLE
	  size += stream.WriteIntegerToken(HandleSize2);
	  size += stream.WriteIntegerToken(PointCount);

	  //point count * sizeof(POINT)
	  if (PointCount > 0)
	  {
		ms = new MemoryStream();
		bw = new BinaryWriter(ms);

		for (int i = 0; i < Math.Min(PointCount, Points.Length); i++)
		{
		  bw.Write(Points[i].X);
		  bw.Write(Points[i].Y);
		}

		bw.Flush();
		data = ms.ToArray();
		size += stream.WriteBinaryToken(data, data.Length);
		bw.Close();
	  }
	  else
	  {
		// An empty token is still written so that the token order stays the same for the reader.
		size += stream.WriteBinaryToken(new byte[0], 0);
	  }

	  size += stream.WriteStringToken(Features);
	  // The returned size is the sum of the values returned by each token write.
	  return size;
	}

	/// <summary>
	/// Maps ZiplShapeType codes to ZvplShapeType codes. Several codes collapse into one, such as
	/// Circle2 and Circle3 into Circle, so a round trip
	/// through Zv2ZiShapeType does not always give back the original code.
	/// </summary>
	public static ZvplShapeType Zi2ZvShapeType(ZiplShapeType ShapeType)
	{
	  switch (ShapeType)
	  {
		case ZiplShapeType.Point:
		  return ZvplShapeType.Point;
		case ZiplShapeType.Points:
		  return ZvplShapeType.Points;
		case ZiplShapeType.Line:
		  return ZvplShapeType.Line;
		case ZiplShapeType.Caliper:
		  return ZvplShapeType.Caliper;
		case ZiplShapeType.Caliper2:
		  return ZvplShapeType.Caliper2;
		case ZiplShapeType.Caliper3:
		  return ZvplShapeType.Caliper5;
		case ZiplShapeType.Calipers:
		  return ZvplShapeType.Caliper3;
		case ZiplShapeType.Calipers2:
		  return ZvplShapeType.Caliper4;
		case ZiplShapeType.Caliper4:
		  return (ZvplShapeType)54; //Caliper4
		case ZiplShapeType.Calipers4:
		  return (ZvplShapeType)55; //Calipers4
		case ZiplShapeType.Scalebar:
		  return ZvplShapeType.Scalebar;
		case ZiplShapeType.Angle3:
		  return ZvplShapeType.Angle3;
		case ZiplShapeType.Angle4:
		  return ZvplShapeType.Angle4;
		case ZiplShapeType.Circle:
		  return ZvplShapeType.Circle;
		case ZiplShapeType.Circle2:
		  return ZvplShapeType.Circle;
		case ZiplShapeType.Circle3:
		  return ZvplShapeType.Circle;
		case ZiplShapeType.Polyline:
		  return ZvplShapeType.Polyline;
		case ZiplShapeType.PolylineSpline:
		  return ZvplShapeType.PolylineSpline;
		case ZiplShapeType.Rectangle:
		  return ZvplShapeType.Rectangle;
		case ZiplShapeType.Ellipse:
		  return ZvplShapeType.Ellipse;
		case ZiplShapeType.Rectangle2:
		  return ZvplShapeType.Rectangle2;
		case ZiplShapeType.RectangleLUT:
		  return ZvplShapeType.RectangleLUT;
		case ZiplShapeType.Polygon:
		  return ZvplShapeType.Polygon;
		case ZiplShapeType.PolygonSpline:
		  return ZvplShapeType.PolygonSpline;
		case ZiplShapeType.Text:
		  return ZvplShapeType.Text;
		case ZiplShapeType.Polygon2:
		  return ZvplShapeType.Polygon;
		case ZiplShapeType.MeasPoint:
		  return ZvplShapeType.MeasPoint;
		case ZiplShapeType.MeasPoints:
		  return ZvplShapeType.MeasPoints;
		case ZiplShapeType.MeasLine:
		  return ZvplShapeType.MeasLine;
		case ZiplShapeType.MeasCaliper:
		  return ZvplShapeType.MeasCaliper;
		case ZiplShapeType.MeasCaliper2:
		  return ZvplShapeType.MeasCaliper2;
		case ZiplShapeType.MeasCalipers:
		  return ZvplShapeType.MeasCaliper3;
		case ZiplShapeType.MeasCalipers2:
		  return ZvplShapeType.MeasCaliper4;
		case ZiplShapeType.MeasCaliper4:
		  return (ZvplShapeType)310; //MeasCaliper4
		case ZiplShapeType.MeasCalipers4:
		  return (ZvplShapeType)311; //MeasCalipers4
		case ZiplShapeType.MeasAngle3:
		  return ZvplShapeType.MeasAngle3;
		case ZiplShapeType.MeasAngle4:
		  return ZvplShapeType.MeasAngle4;
		case ZiplShapeType.MeasCircle:
		  return ZvplShapeType.MeasCircle;
		case ZiplShapeType.MeasCircle2:
		  return (ZvplShapeType)269; //MeasCircle2
		case ZiplShapeType.MeasCircle3:
		  return (ZvplShapeType)270; //MeasCircle3
		case ZiplShapeType.MeasPolyline:
		  return ZvplShapeType.MeasPolyline;
		case ZiplShapeType.MeasRectangle:
		  return ZvplShapeType.MeasRectangle;
		case ZiplShapeType.MeasRectangle2:
		  return ZvplShapeType.MeasRectangle2;
		case ZiplShapeType.MeasEllipse:
		  return ZvplShapeType.MeasEllipse;
		case ZiplShapeType.MeasPolygon:
		  return ZvplShapeType.MeasPolygon;
		case ZiplShapeType.MeasPolygon2:
		  return ZvplShapeType.MeasPolygon;
		case ZiplShapeType.MeasCaliper3:
		  return ZvplShapeType.MeasCaliper5;
		case ZiplShapeType.MeasPolylineSpline:
		  return ZvplShapeType.MeasPolylineSpline;
		case ZiplShapeType.MeasPolygonSpline:
		  return ZvplShapeType.MeasPolygonSpline;
		case ZiplShapeType.MeasLine2:
		  return (ZvplShapeType)284; //MeasLine2
		// Unlisted codes pass through unchanged. For example, AcquisitionTime 29 becomes 29, which
		// Zv2ZiShapeType maps back to AcquisitionTime, and Line2 28 goes both ways through the two
		// defaults.
		default:
		  return (ZvplShapeType)ShapeType;
	  }
	}

	/// <summary>
	/// Reverse of Zi2ZvShapeType, used by ReadFromOleStream on the sub type stored in the blob.
	/// Several pairs differ in name: ZvplShapeType Caliper3, Caliper4 and Caliper5 become Calipers,
	/// Calipers2 and Caliper3.
	/// </summary>
	public static ZiplShapeType Zv2ZiShapeType(ZvplShapeType ShapeType)
	{
	  switch (ShapeType)
	  {
		case ZvplShapeType.Point:
		  return ZiplShapeType.Point;
		case ZvplShapeType.Points:
		  return ZiplShapeType.Points;
		case ZvplShapeType.Line:
		  return ZiplShapeType.Line;
		case ZvplShapeType.Caliper:
		  return ZiplShapeType.Caliper;
		case ZvplShapeType.Caliper2:
		  return ZiplShapeType.Caliper2;
		case ZvplShapeType.Caliper3:
		  return ZiplShapeType.Calipers;
		case ZvplShapeType.Caliper4:
		  return ZiplShapeType.Calipers2;
		case ZvplShapeType.Angle3:
		  return ZiplShapeType.Angle3;
		case ZvplShapeType.Angle4:
		  return ZiplShapeType.Angle4;
		case ZvplShapeType.Circle:
		  return ZiplShapeType.Circle;
		case ZvplShapeType.Scalebar:
		  return ZiplShapeType.Scalebar;
		case ZvplShapeType.Polyline:
		  return ZiplShapeType.Polyline;
		case ZvplShapeType.PolylineSpline:
		  return ZiplShapeType.PolylineSpline;
		case ZvplShapeType.Rectangle:
		  return ZiplShapeType.Rectangle;
		case ZvplShapeType.Rectangle2:
		  return ZiplShapeType.Rectangle2;
		case ZvplShapeType.RectangleLUT:
		  return ZiplShapeType.RectangleLUT;
		case ZvplShapeType.Ellipse:
		  return ZiplShapeType.Ellipse;
		case ZvplShapeType.Text:
		  return ZiplShapeType.Text;
		case ZvplShapeType.Caliper5:
		  return ZiplShapeType.Caliper3;
		case ZvplShapeType.Polygon:
		  return ZiplShapeType.Polygon;
		case ZvplShapeType.PolygonSpline:
		  return ZiplShapeType.PolygonSpline;
		case ZvplShapeType.MeasPoint:
		  return ZiplShapeType.MeasPoint;
		case ZvplShapeType.MeasPoints:
		  return ZiplShapeType.MeasPoints;
		case ZvplShapeType.MeasLine:
		  return ZiplShapeType.MeasLine;
		case ZvplShapeType.MeasCaliper:
		  return ZiplShapeType.MeasCaliper;
		case ZvplShapeType.MeasCaliper2:
		  return ZiplShapeType.MeasCaliper2;
		case ZvplShapeType.MeasCaliper3:
		  return ZiplShapeType.MeasCalipers;
		case ZvplShapeType.MeasCaliper4:
		  return ZiplShapeType.MeasCalipers2;
		case ZvplShapeType.MeasAngle3:
		  return ZiplShapeType.MeasAngle3;
		case ZvplShapeType.MeasAngle4:
		  return ZiplShapeType.MeasAngle4;
		case ZvplShapeType.MeasCircle:
		  return ZiplShapeType.MeasCircle;
		case ZvplShapeType.MeasPolyline:
		  return ZiplShapeType.MeasPolyline;
		case ZvplShapeType.MeasPolylineSpline:
		  return ZiplShapeType.MeasPolylineSpline;
		case ZvplShapeType.MeasRectangle:
		  return ZiplShapeType.MeasRectangle;
		case ZvplShapeType.MeasRectangle2:
		  return ZiplShapeType.MeasRectangle2;
		case ZvplShapeType.MeasEllipse:
		  return ZiplShapeType.MeasEllipse;
		case ZvplShapeType.MeasCaliper5:
		  return ZiplShapeType.MeasCaliper3;
		case ZvplShapeType.MeasPolygon:
		  return ZiplShapeType.MeasPolygon;
		case ZvplShapeType.MeasPolygonSpline:
		  return ZiplShapeType.MeasPolygonSpline;
		// These numbers lie outside the named ZvplShapeType members and map to ZiplShapeType
		// members with the same numeric value.
		case (ZvplShapeType)56: //_3DTriangles
		  return ZiplShapeType._3DTriangles;
		case (ZvplShapeType)57: //_3DContour
		  return ZiplShapeType._3DContour;
		case (ZvplShapeType)58: //_3DBox
		  return ZiplShapeType._3DBox;
		case (ZvplShapeType)59: //_3DCenter
		  return ZiplShapeType._3DCenter;
		case (ZvplShapeType)60: //_3DTexts
		  return ZiplShapeType._3DTexts;
		case (ZvplShapeType)25: //Polygons
		  return ZiplShapeType._Polygons;
		case (ZvplShapeType)26: //Texts
		  return ZiplShapeType._Texts;
		case (ZvplShapeType)27: //Points
		  return ZiplShapeType._Points;
		case (ZvplShapeType)29: //AcquisitionTime
		  return ZiplShapeType.AcquisitionTime;
		case (ZvplShapeType)30: //ExposureTime
		  return ZiplShapeType.ExposureTime;
		case (ZvplShapeType)31: //MultiChannelName
		  return ZiplShapeType.MultiChannelName;
		case (ZvplShapeType)51: //RelativeTime
		  return ZiplShapeType.RelativeTime;
		case (ZvplShapeType)52: //AbsoluteFocusPosition
		  return ZiplShapeType.AbsoluteFocusPosition;
		case (ZvplShapeType)53: //RelativeFocusPosition
		  return ZiplShapeType.RelativeFocusPosition;
		case (ZvplShapeType)269: //MeasCircle2
		  return ZiplShapeType.MeasCircle2;
		case (ZvplShapeType)270: //MeasCircle3
		  return ZiplShapeType.MeasCircle3;
		case (ZvplShapeType)54: //Caliper4
		  return ZiplShapeType.Caliper4;
		case (ZvplShapeType)55: //Calipers4
		  return ZiplShapeType.Calipers4;
		case (ZvplShapeType)310: //MeasCaliper4
		  return ZiplShapeType.MeasCaliper4;
		case (ZvplShapeType)311: //MeasCalipers4
		  return ZiplShapeType.MeasCalipers4;
		case (ZvplShapeType)284: //MeasLine2
		  return ZiplShapeType.MeasLine2;
		// Any other value is cast across unchanged.
		default:
		  return (ZiplShapeType)ShapeType;
	  }
	}


	/// <summary>
	/// Strips the measurement offset. For example, MeasLine 259 (0x103) gives 3, which is Line, and
	/// Region 4096 (0x1000) gives 0.
	/// </summary>
	public static ZiplShapeType GetShapeSubType(ZiplShapeType ShapeType)
	{
	  return (ShapeType & ZiplShapeType._SubTypeMask);
	}

	#endregion
  }
}
