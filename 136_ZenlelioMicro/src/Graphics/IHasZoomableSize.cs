/*
 * Switch for whether an element's size scales with zoom.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface IHasZoomableSize
	{
		bool IsSizeZoomable { get; set; }
	}
}
