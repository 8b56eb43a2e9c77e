/*
 * Renders one bookmarked view off screen into a bitmap as a background job. Init and InitEveCore
 * must both run before run, so that the bookmark, settings, scalebar, model and channel mappings
 * are present. run builds an offline controller and applies the bookmark and export settings to
 * the model. It then adds a scalebar overlay, renders a flat or 360 image, shrinks a supersampled
 * result and unloads the data. The caller takes the image through ReleaseBitmap, and Free drops
 * the other references.
 */
using System;
using System.Drawing;
using calnera.browser.jobs;
using calnera.eve;
using calnera.eve.model;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.core;
using calnera.eveviewer.preferences;
using calnera.eveviewer.tools;
using calnera.ImageAbstraction;


namespace calnera.eveviewer.highres
{
    /// <summary>
    /// Creates a high resolution image.
    /// </summary>
    internal class HighResJob : Job
    {
        public HighResJob()
        {
            this.Name = "High Resolution Rendering";
        }

        public void Init(Bookmark bookmark, HighResExportSettings settings, OfflineScalebar scalebar)
        {
            m_bookmark = bookmark;
            m_settings = settings;
            m_scalebar = scalebar;
        }

        public void InitEveCore(EveModel model, ChannelMapping[] channelMappings)
        {
            m_model = model;
            m_channelMappings = channelMappings;
        }

        public override void Free()
        {
            base.Free();

            // m_settings is not cleared, so Settings stays readable after Free.
            m_model = null;
            m_controller = null;
            m_channelMappings = null;
            m_bookmark = null;
            m_scalebar = null;
        }

        public HighResExportSettings Settings
        {
            get { return m_settings; }
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            if (m_bookmark == null || m_settings == null)
            {
                // Only these two are checked; the model and scalebar from the init calls are used
                // without a check, so both must be set.
                return JobResult.ERROR;
            }

            // Settings
            bool supersampling = EvePreferences.UseOfflineSupersampling;
            float supersamplingFactor = EvePreferences.OfflineSupersamplingFactor;
            bool bicubic = EvePreferences.OfflineSupersamplingBicubic;

            int imageWidth = m_settings.ImageSize.Width;
            int imageHeight = m_settings.ImageSize.Height;
            if (supersampling)
            {
                // Supersampling renders larger and shrinks afterwards. For example, 1920x1080 with
                // factor 1.5 renders at 2880x1620, and the int cast drops any fraction.
                imageWidth = (int)(m_settings.ImageSize.Width * supersamplingFactor);
                imageHeight = (int)(m_settings.ImageSize.Height * supersamplingFactor);
            }
            int cacheSize = m_settings.BlockCacheSize;
            var skipCacheManager = false;

            // Create dummy parent control
            System.Windows.Forms.Control parent = new System.Windows.Forms.Control();
            // The controller is given a parent control even off screen; this one is not added to
            // any form.
            parent.Width = 100;
            parent.Height = 100;

            // Create EVE controller
            m_controller = new OfflineEveController(m_model, parent);
            // The export operation begins before the model is changed and is closed by
            // endOfflineExportOperation after rendering.
            m_controller.beginOfflineExportOperation(cacheSize, skipCacheManager, false);
            m_model.RenderSettings.Slice1.updateScaling(m_model.RenderSettings.GetVoxelScaling());
            m_model.RenderSettings.Slice2.updateScaling(m_model.RenderSettings.GetVoxelScaling());
            m_model.RenderSettings.Slice3.updateScaling(m_model.RenderSettings.GetVoxelScaling());
            m_model.RenderSettings.UI.ShowPrimaryProgress = false;
            m_model.RenderSettings.UI.ShowSecondaryProgress = false;

            // Set model
            monitor.BeginTask(String.Empty, 1.0);
            m_bookmark.ApplyTo(m_model, m_channelMappings);
            m_model.RenderSettings.UI.UIScaling = m_settings.UiScaling;
            // The controller is refreshed with the same cache size only after the bookmark and UI
            // scaling have been applied to the model.
            m_controller.refreshInternalSettings(cacheSize);
            m_controller.SetTargetSize(imageWidth, imageHeight);

            // Place UI elements
            UIImage scalebarOverlay = m_scalebar.DrawScalebar(new Size(imageWidth, imageHeight), m_model.RenderSettings, m_settings.UiScaling);
            m_model.RenderSettings.UI.addUIElement(scalebarOverlay);

            // We always render a timepoint not a subvolume in offline mode (=  RenderPath.TIMESERIES).
            // The Subvolume is used for online rendering, where rendering has to be interactive, and larger datasets would mean loading
            // too many slices. In combination with SliceOnly == true there can also be issues when using bookmarks to animate
            // timepoints, because the custom Resolution would be loaded for all regions and therefore render very slowly.
            m_model.RenderSettings.RenderPath = RenderPath.TIMESERIES;

            // Offline rendering
            CustomOfflineImageCreationProgress progress = new CustomOfflineImageCreationProgress(monitor, false);

            if (m_settings.Is360)
            {
                // The 360 path receives the render size directly, while the flat path relies on
                // the target size set on the controller above.
                m_bitmap = m_controller.runOfflineRendering360(imageWidth, imageHeight, progress);
            }
            else
            {
                m_bitmap = m_controller.runOfflineRendering(progress);
            }

            if (m_bitmap != null)
            {
                // Deferred downsampling to original size
                if (supersampling)
                {
                    // This brings the bitmap back to the requested ImageSize, using bicubic
                    // filtering when that preference is set.
                    m_bitmap = Utilities.ApplyDownsampling(m_bitmap, m_settings.ImageSize.Width, m_settings.ImageSize.Height, bicubic);
                }
            }

            // Unload data
            m_controller.endOfflineExportOperation();
            m_model.SetDataModelInactive();

            // A null bitmap still yields SUCCESS unless the monitor was canceled, so the result of
            // ReleaseBitmap can be null.
            return monitor.IsCanceled ? JobResult.CANCELED : JobResult.SUCCESS;
        }

        public Bitmap ReleaseBitmap()
        {
            // Hands the bitmap over to the caller; a second call returns null.
            Bitmap result = m_bitmap;
            m_bitmap = null;
            return result;
        }


        #region Members

        EveModel m_model;
        OfflineEveController m_controller;

        HighResExportSettings m_settings;
        Bookmark m_bookmark;
        OfflineScalebar m_scalebar;

        Bitmap m_bitmap;
        ChannelMapping[] m_channelMappings;

        #endregion Members
    }
}
