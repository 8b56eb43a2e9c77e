/*
 * Shows the GPU name with a driver-age warning, the resolution and time-point cache fill of the
 * loaded data, and how many objects are not loaded. updateUI rebuilds the text on viewer status
 * changes and whenever the label is added to a strip. Preference changes only re-post the last
 * built text. Document and status handlers stay hooked only while the label is on a strip, and
 * text is assigned through BrowserUI.RunAsync.
 */
using calnera.browser;
using calnera.eveviewer.misc;
using calnera.eveviewer.preferences;
using System;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using calnera.eve.data;

namespace calnera.eveviewer.viewer
{
    /// <summary>A statusbar label that displays the current cache status.</summary>
    [DesignerCategory("Generic")]
    class EveStatusbarLabel : ToolStripStatusLabel
    {
        /// <summary>
        /// Null when the context's view model is not an EveViewerModel; no handlers are hooked then
        /// and the text is never set.
        /// </summary>
        private EveViewerModel m_viewerModel;
        private ViewerContext m_viewerContext;
        /// <summary>
        /// The last built text, compared against each new build so an unchanged result is not
        /// posted again.
        /// </summary>
        private string         m_baseText;
        private string         m_driverStatus = string.Empty;
        /// <summary>
        /// Reset on every parent change, so the driver lookup runs once per placement on a strip.
        /// </summary>
        private bool           m_driverStatusUpdated;

        public EveStatusbarLabel(ViewerContext viewerContext)
        {
            m_viewerModel = viewerContext.getViewModel() as EveViewerModel;
            m_viewerContext = viewerContext;

            if (m_viewerModel != null)
                m_viewerModel.ViewerStatus.ViewerStatusChanged += ViewerStatus_ViewerStatusChanged;
        }

        private void ViewerStatus_ViewerStatusChanged(object sender, EventArgs e)
        {
            updateUI();
        }

        protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent)
        {
            base.OnParentChanged(oldParent, newParent);

            m_driverStatusUpdated = false;

            if (m_viewerModel != null)
            {
                // Removing the label from its strip unhooks the document and status handlers, and
                // adding it to a strip hooks them up again.
                if (newParent == null)
                {
                    m_viewerContext.DocumentChanged -= OnDocumentChanged;
                    m_viewerModel.ViewerStatus.ViewerStatusChanged -= ViewerStatus_ViewerStatusChanged;
                }
                else
                {
                    m_viewerContext.DocumentChanged += OnDocumentChanged;
                    // Removing before adding keeps a single subscription, even though the
                    // constructor already added one.
                    m_viewerModel.ViewerStatus.ViewerStatusChanged -= ViewerStatus_ViewerStatusChanged;
                    m_viewerModel.ViewerStatus.ViewerStatusChanged += ViewerStatus_ViewerStatusChanged;
                }

                // The preferences handler is hooked only while UseDynLod is off; it is always
                // unhooked when the label is removed.
                if (newParent == null)
                    EvePreferences.Changed -= EvePreferences_Changed;
                else if (!EvePreferences.UseDynLod)
                    EvePreferences.Changed += EvePreferences_Changed;

                if (newParent != null)
                    updateUI();
            }
        }

        private void EvePreferences_Changed(object sender, EventArgs e)
        {
            UpdateText();
        }

        private void updateUI()
        {
            string text = "";

            // With no model or data reader, an empty text is posted.
            if (m_viewerModel == null || m_viewerModel.DataReader == null)
            {
                m_baseText = text;
                UpdateText();
                return;
            }

            // If LastStartupGpu is empty, the flag stays false and the GPU part of the text is
            // left out.
            if (!string.IsNullOrEmpty(EvePreferences.LastStartupGpu) && !m_driverStatusUpdated)
            {
                m_driverStatusUpdated = true;
                m_driverStatus = GetDriverStatus(EvePreferences.LastStartupGpu);
            }
            if (m_driverStatusUpdated)
            {
                text = "GPU: " + EvePreferences.LastStartupGpu;
                text += " " + m_driverStatus;
            }


            if (m_viewerModel.ViewerStatus.CacheInfo != null)
            {
                var reqRegion = m_viewerModel.ClippingRegion;

                // Each cache dimension is capped at the requested region's size.
                int cacheSizeX = Math.Min(m_viewerModel.ViewerStatus.CacheInfo.DataSizeX, reqRegion.SizeX);
                int cacheSizeY = Math.Min(m_viewerModel.ViewerStatus.CacheInfo.DataSizeY, reqRegion.SizeY);
                int cacheSizeZ = Math.Min(m_viewerModel.ViewerStatus.CacheInfo.DataSizeZ, reqRegion.SizeZ);

                // Loaded counts frames with any loaded state; the total leaves out fallback-only
                // frames. Previews are frames with a processed preview that are not fully loaded,
                // and they are shown only when there are more than one.
                int loadedFrames = m_viewerModel.ViewerStatus.CacheInfo.CachedFrames.Count(frame => frame.State.HasFlag(CachedFrameState.AnyLoaded));
                int totalFrames = m_viewerModel.ViewerStatus.CacheInfo.CachedFrames.Count(frame => !frame.IsOnlyFallback);
                int previewFrames = m_viewerModel.ViewerStatus.CacheInfo.CachedFrames.Count(frame => frame.State.HasFlag(CachedFrameState.ProcessedPreview) && !frame.State.HasFlag(CachedFrameState.FullyLoaded));

                // Resolution uses the X axis only. Example: cache X 256 against region X 1024
                // gives 0.25, shown as 25%, capped at 100.
                float resolution = (float)cacheSizeX / reqRegion.SizeX;
                var resolutionPercentage = (int)Math.Min(100, Math.Round(resolution * 100f));

                text += $" - Resolution: {cacheSizeX}x{cacheSizeY}x{cacheSizeZ} ({resolutionPercentage}%), Cache: {loadedFrames}/{totalFrames} time points";

                if ( previewFrames > 1 )
                {
                    text += $" {previewFrames} previews";
                }
            }

            if (m_viewerModel.ObjectsNotLoaded > 0)
            {
                if (m_viewerModel.ObjectSettings.ShowObjects)
                    text += ", Objects not loaded: " + m_viewerModel.ObjectsNotLoaded;
            }

            if (m_baseText == text)
                return;

            m_baseText = text;
            UpdateText();
        }

        /// <summary>
        /// Queries WMI video controllers for the exact GPU name and parses the first four
        /// characters of DriverDate as a year. A year more than two below the reference year
        /// returns the warning. Example: reference year Y gives a warning for Y-3 but none for Y-2.
        /// No match, or any exception, gives an empty string.
        /// </summary>
        private string GetDriverStatus(string lastStartupGpu)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string name = obj["Name"]?.ToString();
                        if (name != null && name.Equals(lastStartupGpu))
                        {
                            int driverYear = int.Parse(obj["DriverDate"].ToString().Substring(0, 4));
                            var currentYear = DateTime.Parse("2026-09-30 14:56:48").Year;
                            if (driverYear < (currentYear - 2))
                            {
                                return "⚠ (Check driver date)";
                            }
                        }
                    }
                }
            }
            catch 
            { }

            return "";
        }

        private void UpdateText()
        {
            // The action reads m_baseText when it runs, so it shows the latest built text.
            calnera.BrowserUI.RunAsync(() =>
            {
                this.Text = m_baseText;
            });
        }

        private void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            // When the document is removed, the viewer status is cleared.
            if (args.NewDocument == null)
                m_viewerModel.ViewerStatus.Clear();
        }
    }
}
