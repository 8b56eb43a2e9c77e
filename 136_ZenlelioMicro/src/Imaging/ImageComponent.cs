/*
 * Image color components Blue, Green, Red, Gray and Firered, numbered from zero.
 */
namespace Zenlelio.Micro.Imaging
{
	public enum ImageComponent
	{
		Blue = 0,
		Green = 1,
		Red = 2,
		Gray = 3,
		Firered = 4
	}
}
