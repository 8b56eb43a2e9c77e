/*
 * Contract for showing bitmaps on a feedback layer: add or remove an image, then move it or show
 * or hide it, with each call naming the image by its Bitmap.
 */
using System.Drawing;

namespace calnera.eveviewer
{
	internal interface IFeedbackLayerAware
	{
		void AddToFeedbackLayer(Bitmap image);
		void RemoveFromFeedbackLayer(Bitmap image);
		void SetPosition(Bitmap image, PointF pos);
		void SetVisibility(Bitmap image, bool visible);
	}
}
