/*
 * Opens a named OpenCV window and shows the image in it only when displayIt is true; otherwise it
 * does nothing.
 */
namespace calnera.alignment
{
	/// <summary>
	/// Description of UtilOpenCV.
	/// </summary>
	internal class UtilOpenCV
	{
        public static unsafe void showDebugWindows(_IplImage* imageToDisplay, sbyte* windowname, bool displayIt)
        {
            if (displayIt == true)
            {
                Module1.cvNamedWindow(windowname, 1);
                Module1.cvShowImage(windowname, imageToDisplay);
            }
        }
	}
}
