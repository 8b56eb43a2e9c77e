/*
 * Picture fitting: None, Stretch or Clip.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum PictureAlignment
	{
		None = 0,
		Stretch = 1,
		Clip = 2
	}
}
