/*
 * Animation kinds: None, or basic transforms driven by key frames.
 */
namespace Zenlelio.Micro.Graphics.Animation
{
	public enum AnimationType
	{
		None = 0,
		KeyFrameBasicTransform = 1
	}
}
