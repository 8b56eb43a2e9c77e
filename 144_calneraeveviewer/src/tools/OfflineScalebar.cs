/*
 * Draws a scalebar into a bitmap-based UIImage for a given target size, with no UI service
 * involved. The physical size of one screen pixel is found by projecting a unit-wide span of model
 * space onto the image plane. That value is passed to the owned Scalebar to draw, and the image is
 * centered at the figure's HUD position. Disposing the object disposes the Scalebar.
 */
using System;
using calnera.browser.scalebar;
using calnera.eve;
using SharpDX;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace calnera.eveviewer.tools;

internal class OfflineScalebar : IDisposable
{
    private readonly Scalebar m_scalebar;
    private readonly int m_scopeWidth;
    private readonly double m_pixelSizeX;
    private ZoomBehaviour prevBehaviour;

    public OfflineScalebar(int scopeWidth, double pixelSizeX)
    {
        m_scalebar = new Scalebar();
        m_scopeWidth = scopeWidth;
        m_pixelSizeX = pixelSizeX;
    }

    public bool IsVisible { get; set; }

    public UIImage DrawScalebar(Size targetImageSize, RenderSettings renderSettings, float uiScaling)
    {
        m_scalebar.ScalebarHUDExtent = targetImageSize;

        double pixelsizeScreenspace = CalculatePixelsizeScreenspace(targetImageSize, renderSettings);

        m_scalebar.Draw(pixelsizeScreenspace, targetImageSize.Width, 1.0, uiScaling);

        var p = m_scalebar.GetHUDPosition();
        // The center is the HUD position plus half the figure size, with Y measured from the
        // opposite edge by subtracting from the image height.
        var p1 = new Point(p.X + (int)(m_scalebar.ScalebarFigure.Width * 0.5f), targetImageSize.Height - (p.Y + (int)(m_scalebar.ScalebarFigure.Height * 0.5f)));

        var scalebarImage = UIImage.FromBitmap(m_scalebar.ScalebarFigure);
        scalebarImage.CenterPosition = new System.Drawing.PointF(p1.X, p1.Y);
        scalebarImage.Visible = IsVisible;

        return scalebarImage;
    }

    public void Dispose()
    {
        m_scalebar.Dispose();
    }

    public void SwitchToFixed(double zoomedPixelSize)
    {
        // DYNAMIC is recorded as the behaviour to return to only when the switch to FIXED reports
        // success. ResetZoomBehaviour then switches back to that stored value.
        if (m_scalebar.SwitchToZoomBehaviour(ZoomBehaviour.FIXED, zoomedPixelSize))
        {
            prevBehaviour = ZoomBehaviour.DYNAMIC;
        }
    }

    public void ResetZoomBehaviour()
    {
        m_scalebar.SwitchToZoomBehaviour(prevBehaviour, 0.0);
    }

    private double CalculatePixelsizeScreenspace(Size targetImageSize, RenderSettings renderSettings)
    {
        // Example: the projections of -0.5 and 0.5 are 0.25 and 0.75 on a width of 1000, giving a
        // span of 500 px. With scopeWidth = 1000 and pixelSizeX = 0.1, the result is 1000 / 500 *
        // 0.1 = 0.2 per screen pixel. ValidDistance turns a zero or invalid span into 0.0001.
        float lowerValue = renderSettings.Camera.ProjectToImageplane(new Vector3(-0.5f, 0.0f, 0.0f), renderSettings).X;
        float upperValue = renderSettings.Camera.ProjectToImageplane(new Vector3(0.5f, 0.0f, 0.0f), renderSettings).X;

        float lowerPixelX = lowerValue * (float)targetImageSize.Width;

        float imagePlaneX = ScalebarHandler.ValidDistance(upperValue * targetImageSize.Width, lowerPixelX, 0.0001f);

        return m_scopeWidth / imagePlaneX * m_pixelSizeX;
    }
}
