/*
 * Help identifiers for each graphic element kind, numbered consecutively from 7701 to 7726 with no
 * duplicates. Values are explicit, so reordering the members does not change them, and each
 * drawing element maps to exactly one number.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum GraphicElementsHelpID
	{
		PolygonGraphics = 7701,
		BezierGraphics = 7702,
		ActivePolygonGraphics = 7703,
		MultiPolygonGraphics = 7704,
		RectangleGraphics = 7705,
		TiltRectangleGraphics = 7706,
		CircleGraphics = 7707,
		InOutCircleGraphics = 7708,
		OutInCircleGraphics = 7709,
		PointsCircleGraphics = 7710,
		LengthGraphics = 7711,
		LineGraphics = 7712,
		DistanceGraphics = 7713,
		CaliperGraphics = 7714,
		PolylineGraphics = 7715,
		OpenBezierGraphics = 7716,
		ActivePolylineGraphics = 7717,
		MultiCalipersGraphics = 7718,
		MultiDistanceGraphics = 7719,
		ConnectedAngleGraphics = 7720,
		DisconnectedAngleGraphics = 7721,
		MarkerGraphics = 7722,
		EventsGraphics = 7723,
		PointsRelativeGraphics = 7724,
		WeldingGraphics = 7725,
		MultiInterdistanceGraphics = 7726
	}
}
