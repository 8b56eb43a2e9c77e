/*
 * Groups of features by geometry kind, with None (0) as default.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum FeatureGroup
	{
		None = 0,
		Region1d = 1,
		Region2d = 2,
		Region3d = 3,
		Line = 4,
		Lines = 5,
		Point = 6,
		Points = 7,
		Angle = 8,
		Image = 9,
		Regions2d = 10,
		Draw = 11
	}
}
