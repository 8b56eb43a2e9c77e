/*
 * Keeps a screen scalebar in a UI service in step with the render settings and the current view.
 * Changes to IsScalebarVisible on the RenderSettingsModel, or ScalebarUpdated from the Scalebar,
 * run through ResetCache, UpdateScalebar and RefreshView in that order. UpdateScalebar compares
 * the client size and screen-space pixel size with cached values. It redraws, adds and positions a
 * new figure only when they differ, and removes the previous figure when the bar is hidden or
 * redrawn. The static pixel-size calculation projects the clipped region onto the image plane.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using calnera.browser.scalebar;
using calnera.eveviewer.core;
using calnera.eveviewer.Services;
using calnera.eveviewer.viewer;
using calnera.ImageAbstraction;
using SharpDX;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace calnera.eveviewer.tools;

internal class ScalebarHandler : IDisposable
{
    private const int imagePlaneProjectionClampMin = -10;
    private const int imagePlaneProjectionClampMax = 10;

    private Scalebar m_scalebar;
    private bool m_scalebarVisible;
    private IServiceProvider m_serviceProvider;
    private IAdaptable m_adaptable;
    private RenderSettingsModel m_renderSettingsModel;

    /// <summary>
    /// This cache lets UpdateScalebar skip redrawing when nothing changed. A null value never
    /// compares equal, so clearing it forces the next update to redraw.
    /// </summary>
    private Size? currentClientSize;
    private double? currentScreenspacePixelSize;

    public bool IsScalebarVisible
    {
        get { return m_scalebarVisible; }
        set
        {
            m_scalebarVisible = value;
            ResetCache();
            UpdateScalebar();
            RefreshView();
        }
    }

    /// <summary>
    /// PropertyChanged is attached without a null check, so the adaptable must supply a
    /// RenderSettingsModel.
    /// </summary>
    public ScalebarHandler(IServiceProvider serviceProvider, IAdaptable adaptable)
    {
        m_adaptable = adaptable;
        m_serviceProvider = serviceProvider;
        m_renderSettingsModel = m_adaptable.GetAdapter<RenderSettingsModel>();

        m_scalebar = new Scalebar();
        m_scalebar.ScalebarUpdated += OnScalebarUpdated;

        m_renderSettingsModel.PropertyChanged += RenderSettingsModel_PropertyChanged;
    }
    /// <summary>
    /// Unsubscribes both handlers, removes any figure still in the UI service and then disposes the
    /// Scalebar.
    /// </summary>
    public void Dispose()
    {
        m_scalebar.ScalebarUpdated -= OnScalebarUpdated;

        if (m_renderSettingsModel != null)
        {
            m_renderSettingsModel.PropertyChanged -= RenderSettingsModel_PropertyChanged;
        }

        if (m_scalebar.ScalebarFigure != null)
        {
            m_serviceProvider.GetService<UIService>().RemoveElement(m_scalebar.ScalebarFigure);
        }

        m_scalebar.Dispose();
    }
    private void RenderSettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only the IsScalebarVisible property is forwarded, and it goes through the setter so the
        // cache reset, redraw and refresh also run.
        if (e.PropertyName == "IsScalebarVisible")
        {
            IsScalebarVisible = m_renderSettingsModel.IsScalebarVisible;
        }
    }
    public void RefreshView()
    {
        var rm = m_serviceProvider.GetService<UIService>();
        rm.Refresh();
    }

    public void UpdateScalebar()
    {
        var prevScalebar = m_scalebar.ScalebarFigure;
        var uiService = m_serviceProvider.GetService<UIService>();
        var renderService = m_serviceProvider.GetService<RenderService>();

        bool removeScalebar = false;
        bool resetCache = false;

        var currentClientSize = uiService.GetClientSize();
        double pixelsizeScreenspace = CalculatePixelsizeScreenspace(m_serviceProvider, m_adaptable);

        // A hidden bar, no active data, an empty client area or an infinite or NaN pixel size all
        // remove the current figure and clear the cache, so the next valid state redraws.
        if (!IsScalebarVisible || !renderService.HasActiveData || currentClientSize.IsEmpty)
        {
            resetCache = true;
            removeScalebar = true;
        }
        else if (double.IsInfinity(pixelsizeScreenspace) || double.IsNaN(pixelsizeScreenspace))
        {
            resetCache = true;
            removeScalebar = true;
        }
        else if (currentClientSize.Width == this.currentClientSize?.Width &&
            currentClientSize.Height == this.currentClientSize?.Height &&
            pixelsizeScreenspace == this.currentScreenspacePixelSize)
        {
            // Same size and same pixel size as the cached values: the shown figure stays as it is.
            resetCache = false;
            removeScalebar = false;
        }
        else
        {
            // The cache is updated before drawing. prevScalebar was captured before Draw, so the
            // figure shown before this call is removed below after the new one is added.
            this.currentClientSize = currentClientSize;
            this.currentScreenspacePixelSize = pixelsizeScreenspace;

            resetCache = false;
            removeScalebar = true;

            m_scalebar.ScalebarHUDExtent = currentClientSize;
            m_scalebar.Draw(pixelsizeScreenspace, currentClientSize.Width, 1.0f);

            var p = m_scalebar.GetHUDPosition();

            uiService.AddElement(m_scalebar.ScalebarFigure);

            // Example: client height 600, HUD Y of 20 and figure height 40 give y = 600 - (20 +
            // 20) = 560.
            Point p1 = new Point(
                x: p.X + (int)(m_scalebar.ScalebarFigure.Width * 0.5f),
                y: currentClientSize.Height - (p.Y + (int)(m_scalebar.ScalebarFigure.Height * 0.5f))
            );

            // Integer halving drops the .5 for odd widths. A width of 101 gives an offset of 50,
            // so one is added to give 51.
            if (m_scalebar.ScalebarFigure.Width % 2 != 0)
            {
                p1.X += 1;
            }

            uiService.SetElementPosition(m_scalebar.ScalebarFigure, p1.X, p1.Y);
            uiService.SetElementVisibility(m_scalebar.ScalebarFigure, m_scalebarVisible && renderService.HasActiveData);
        }

        if (removeScalebar && prevScalebar != null)
        {
            uiService.RemoveElement(prevScalebar);
        }

        if (resetCache)
        {
            ResetCache();
        }
    }
    public void RemoveScalebarFromModel()
    {
        var uiService = m_serviceProvider.GetService<UIService>();
        uiService.RemoveElement(m_scalebar.ScalebarFigure);
    }
    /// <summary>
    /// The cache is cleared first because a figure removed by RemoveScalebarFromModel would
    /// otherwise not be added back when the size and pixel size are unchanged.
    /// </summary>
    public void AddScalebarToModel()
    {
        ResetCache();
        UpdateScalebar();
    }

    /// <summary>
    /// This calculates the scalebar pixel size based. But dont call this too often per frame, its expensive
    /// </summary>
    public static double CalculatePixelsizeScreenspace(IServiceProvider provider, IAdaptable adaptable)
    {
        var renderService = provider.GetService<RenderService>();
        UIService uiService = provider.GetService<UIService>();
        DataService dataService = provider.GetService<DataService>();
        //we take the maximum of the cliped volume

        ClippingSettingsModel clippingSettings = adaptable.GetAdapter<ClippingSettingsModel>();
        // NaN here makes UpdateScalebar remove the bar and clear the cache.
        if (clippingSettings == null)
        {
            return double.NaN;
        }

        ClippingRegion localBounds = clippingSettings.ClippingRegion;

        if (localBounds.IsEmpty)
        {
            return double.NaN;
        }

        // The largest side becomes 1, so the biggest axis spans -0.5 to 0.5. Example: SizeX = 400
        // and SizeY = 200 give maxLengthX = 0.5 and maxLengthY = 0.25.
        var targetIntensity = Math.Max(localBounds.SizeX, Math.Max(localBounds.SizeY, localBounds.SizeZ));

        float maxLengthX = localBounds.SizeX / (float)targetIntensity * 0.5f;
        float maxLengthY = localBounds.SizeY / (float)targetIntensity * 0.5f;

        var pixelsizeX_lower_P = renderService.ProjectToImagePlane(new Vector3(-maxLengthX, 0.0f, 0.0f));
        var pixelsizeX_upper_P = renderService.ProjectToImagePlane(new Vector3(maxLengthX, 0.0f, 0.0f));

        var pixelsizeY_lower_P = renderService.ProjectToImagePlane(new Vector3(0.0f, -maxLengthY, 0.0f));
        var pixelsizeY_upper_P = renderService.ProjectToImagePlane(new Vector3(0.0f, maxLengthY, 0.0f));

        var pixelsizeX_lower_X = pixelsizeX_lower_P.X;
        var pixelsizeX_upper_X = pixelsizeX_upper_P.X;

        var pixelsizeY_lower_y = pixelsizeY_lower_P.X;
        var pixelsizeY_upper_y = pixelsizeY_upper_P.X;

        // Clamping to [-10, 10] limits the span when a projection lands far outside the image
        // plane.
        pixelsizeX_lower_X = Math.Clamp(pixelsizeX_lower_X, imagePlaneProjectionClampMin, imagePlaneProjectionClampMax);
        pixelsizeX_upper_X = Math.Clamp(pixelsizeX_upper_X, imagePlaneProjectionClampMin, imagePlaneProjectionClampMax);
        pixelsizeY_lower_y = Math.Clamp(pixelsizeY_lower_y, imagePlaneProjectionClampMin, imagePlaneProjectionClampMax);
        pixelsizeY_upper_y = Math.Clamp(pixelsizeY_upper_y, imagePlaneProjectionClampMin, imagePlaneProjectionClampMax);

        Size clientSize = uiService.GetClientSize();

        var xDiff = Math.Abs(pixelsizeX_upper_X - pixelsizeX_lower_X);
        var yDiff = Math.Abs(pixelsizeY_upper_y - pixelsizeY_lower_y);

        float lowerPixel;
        float upperPixel;
        double physicalExtent;

        float defaultValue = 0.0001f;

        // The axis with the larger projected span is used, and both branches scale by the client
        // width. Example: X projections of 0.2 and 0.8 on a width of 1000 give 600 px, so a SizeX
        // of 400 yields 400 / 600 * PixelSizeX.
        if (xDiff > yDiff)
        {
            lowerPixel = pixelsizeX_lower_X * (float)clientSize.Width;
            upperPixel = pixelsizeX_upper_X * (float)clientSize.Width;
            physicalExtent = clippingSettings.ClippingRegion.SizeX;
        }
        else
        {
            lowerPixel = pixelsizeY_lower_y * (float)clientSize.Width;
            upperPixel = pixelsizeY_upper_y * (float)clientSize.Width;
            physicalExtent = clippingSettings.ClippingRegion.SizeY;
        }

        // A zero, NaN or infinite span becomes 0.0001, so the division below stays finite.
        float imagePlaneX = ValidDistance(lowerPixel, upperPixel, defaultValue);

        // Physical extent of the clipped region along the chosen axis divided by its on-screen width
        // gives physical size per screen pixel.
        return physicalExtent / imagePlaneX * dataService.PixelSizeX;
    }

    public static float ValidDistance(float lowerValue, float upperValue, float defaultValue = 0.0001f)
    {
        float diff = Math.Abs(upperValue - lowerValue);

        // The order of the arguments does not matter because of the absolute value. Equal inputs
        // return defaultValue.
        diff = (float.IsInfinity(diff) || float.IsNaN(diff)) || diff == 0 ? defaultValue : diff;

        return diff;
    }

    private void ResetCache()
    {

        currentClientSize = null;
        currentScreenspacePixelSize = null;
    }

    private void OnScalebarUpdated(object sender, EventArgs e)
    {
        // The Scalebar reported a change, so the cache is cleared to force a redraw even when size
        // and pixel size are unchanged.
        ResetCache();
        UpdateScalebar();
        RefreshView();
    }
}
