/*
 * Applies the stored EvePreferences to an EveViewerModel: render and performance factors,
 * background colours, measure box, centroid size, orientation cross, branding image, keyboard
 * mapping and lighting shininess. Setters push a value into the model and write it back to
 * EvePreferences, then raise a model change or refresh so the view picks it up. ApplyPreferences
 * runs under a lock and rebuilds the branding image on each call; LoadFromPreferences reruns the
 * background, measure box, centroid and caching setters and sets the render mode.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Forms;
using calnera.eve;
using calnera.eve.model;
using calnera.eveviewer.Properties;
using calnera.eveviewer.viewer;
using calnera.objectstore.commands;
using calnera.objectstore.mesh;
using static calnera.objectstore.styles.ObjectStyleDefaults;

namespace calnera.eveviewer.preferences
{
    internal class PreferenceHandler
    {
        private EveViewerModel m_viewerModel;
        /// <summary>
        /// Holds the image currently added to the UI, so the next ApplyPreferences can remove it
        /// before adding a new one.
        /// </summary>
        private UIImage m_brandingImage;

        public bool HideSegmentSwitchWarning
        {
            get => EvePreferences.HideSegmentSwitchWarning;
            set => EvePreferences.HideSegmentSwitchWarning=value;
        }
        public bool HideSegmentSwitchWarningMagicWand
        {
            get => EvePreferences.HideSegmentSwitchWarningMagicWand;
            set => EvePreferences.HideSegmentSwitchWarningMagicWand=value;
        }
        
        /// <summary>
        /// The getter returns this field, not EvePreferences, so it reads false until the setter
        /// has been used.
        /// </summary>
        private bool m_syncClippingToCurrentPlane;
        public bool SyncClippingToCurrentPlane
        {
            get => m_syncClippingToCurrentPlane;
            set {
                m_syncClippingToCurrentPlane = value;
                EvePreferences.SyncClippingToCurrentPlane = m_syncClippingToCurrentPlane;
            }
        }
        
        /// <summary>
        /// Plain in-memory flag; it is not stored in EvePreferences.
        /// </summary>
        public bool ShowBrandingImage
        {
            get;
            set;
        }
        
        public GpuCachingStrategy GpuCachingStrategy
        {
            get => EvePreferences.GpuCachingStrategy; 
            set => EvePreferences.GpuCachingStrategy=value;
        }

        public PreferenceHandler(EveViewerModel viewModel)
        {
            m_viewerModel = viewModel;
        }

        /// <summary>
        /// With a gradient the second colour is the first darkened by 100 per channel, floored at 0
        /// and fully opaque; for example (180, 120, 60) becomes (80, 20, 0). Without a gradient
        /// both colours are the same.
        /// </summary>
        private void SetBackground(Color bgColor, bool useGradient)
        {
            Color bgColor2;
            if (useGradient)
            {
                int offset = 100;
                bgColor2 = System.Drawing.Color.FromArgb(255, Math.Max(0, bgColor.R-offset), Math.Max(0, bgColor.G - offset), Math.Max(0, bgColor.B - offset));
            }
            else
            {
                bgColor2 = bgColor;
            }
            m_viewerModel.UI.BackgroundColor1 = bgColor;
            m_viewerModel.UI.BackgroundColor2 = bgColor2;
            
            // UI colours and the legend are refreshed after both colours are set.
            m_viewerModel.UpdateUIColors();
            m_viewerModel.UpdateLegend();
        }

        internal float GetCentroidScalingFactor()
        {
            return EvePreferences.CentroidSize;
        }
        
        /// <summary>
        /// Updates the shared 3D centroid scaling and the stored preference, then pushes the object
        /// settings to the object handler so existing objects take the new size.
        /// </summary>
        internal void SetCentroidScalingFactor(float centroidSize)
        {
            CentroidScaling3D = centroidSize;
            EvePreferences.CentroidSize = centroidSize;
            m_viewerModel.ObjectHandler.UpdateObjectSettings(m_viewerModel.ObjectSettings);
        }
        
        public void SetOrientationCrossPosition(OrientationCrossPosition crossPosition)
        {
            // The cross is drawn on the axes only for AtAxis; every other position turns that off.
            m_viewerModel.UI.RenderOrientationCrossOnAxes = crossPosition == OrientationCrossPosition.AtAxis;
            EvePreferences.OrientationCrossPosition = crossPosition;
            // Raising UISettings notifies model listeners of the change.
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.UISettings);
        }
        

        public void SetMeasurebox(bool showOutlineBox, bool showGrid, bool showScale, bool showText)
        {
            // Opacity is not a parameter; it comes from the view preferences.
            var viewPreferences = ViewPreferences.Current;

            var measureboxSetup = new MeasureboxSetup()
            {
                ShowGrid = showGrid,
                ShowScale = showScale,
                ShowScaleInfo = showText,
                ShowOutlineBox = showOutlineBox,
                MeasureBoxOpacity = viewPreferences.MeasureBoxOpacity
            };
            
            // The model gets a new MeasureboxSetup rather than changes to the existing one.
            m_viewerModel.UI.MeasureboxSetup = measureboxSetup;

            EvePreferences.MeasureboxOutline = showOutlineBox;
            EvePreferences.MeasureboxGrid = showGrid;
            EvePreferences.MeasureboxScale = showScale;
            EvePreferences.MeasureboxText = showText;
            
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.UISettings);
        }

        /// <summary>
        /// Lock object that stops two ApplyPreferences calls from interleaving, in particular the
        /// removal and re-adding of the branding image.
        /// </summary>
        private readonly object sync = new object();
        internal void ApplyPreferences()
        {
            lock (sync)
            {
                //data and performance settings
                m_viewerModel.InternalModel.RenderSettings.PerformanceSettings.InteractiveSamplingRateFactor = EvePreferences.SampleRate / 100f;
                m_viewerModel.InternalModel.RenderSettings.PerformanceSettings.InteractiveSizeFactor = EvePreferences.SampleResolution / 100f;
                m_viewerModel.InternalModel.RenderSettings.DataSettings.LodBias = EvePreferences.LodBias;
                // The quality enum's integer value is used as an index into SampleQualityOptions,
                // so every quality value must fall within that array.
                m_viewerModel.InternalModel.RenderSettings.PerformanceSettings.OnlineStepsize = HardwareClass.SampleQualityOptions[(int)EvePreferences.OnlineSamplingQuality];
                m_viewerModel.InternalModel.RenderSettings.UseInterleavedRaycasting = EvePreferences.UseInterleavedSampling;
                m_viewerModel.InternalModel.RenderSettings.ApplySmoothing = EvePreferences.EnableNoiseReduction;
                m_viewerModel.InternalModel.RenderSettings.MaxAccumulationCount = EvePreferences.MaxAccumulationCount;
                //UI settings
                m_viewerModel.UI.RenderOrientationCrossOnAxes = EvePreferences.OrientationCrossPosition == OrientationCrossPosition.AtAxis;
                m_viewerModel.InternalModel.RenderSettings.RenderInterpolated = EvePreferences.RenderInterpolated;
                
                //intensity vs rgb
                m_viewerModel.InternalModel.RenderSettings.DataSettings.UseRgbProjection = !EvePreferences.Data.UseIntensityForMip;

                m_viewerModel.SetPlaneSync(EvePreferences.SyncClippingToCurrentPlane);

                SetBackground(EvePreferences.BackgroundColor, EvePreferences.BackgroundGradient);

                //update logo
                if (m_brandingImage != null)
                {
                    m_viewerModel.UI.removeUIElement(m_brandingImage);
                    m_brandingImage = null;
                }
                Bitmap img = null;
                var brandingImgPath = EvePreferences.BrandingImagePath;

                // The "<default>" marker selects the built-in image, using the large variant when
                // the primary screen's working area is taller than 1200 pixels.
                if (brandingImgPath == "<default>")
                {
                    if (Screen.PrimaryScreen.WorkingArea.Height > 1200)
                        img = new Bitmap(Resources.branding_vision4d_big);
                    else
                        img = new Bitmap(Resources.branding_vision4d);
                }
                else
                {
                    // A path that cannot be loaded leaves no branding image; the exception is
                    // swallowed.
                    try
                    {
                        img = new Bitmap(brandingImgPath);
                    }
                    catch (Exception)
                    {
                        img = null;
                    }
                }
                if (img != null)
                {
                    m_brandingImage = UIImage.FromBitmap(img);
                    img.Dispose();
                    m_brandingImage.Visible = EvePreferences.BrandingImageShow;
                    // The centre is offset by half the image size plus 45, so the image's nearest
                    // edges sit 45 units from the origin on each axis; a 200 by 80 image gets
                    // centre (-145, 85).
                    m_brandingImage.CenterPosition = (PointF)new System.Drawing.Point(-45 - (int)(m_brandingImage.ImageWidth / 2f), 45 + (int)(m_brandingImage.ImageHeight / 2f));
                    m_viewerModel.UI.addUIElement(m_brandingImage);
                    img.Dispose();
                }
                // Mapping values other than these three leave the current input mapping unchanged.
                switch (EvePreferences.InputMapping)
                {
                    case InputMapping.Qwertz:
                        m_viewerModel.EveCore.SetInputMapping(InputMappings.Qwertz);
                        break;
                    case InputMapping.Qwerty:
                        m_viewerModel.EveCore.SetInputMapping(InputMappings.Qwerty);
                        break;
                    case InputMapping.Azerty:
                        m_viewerModel.EveCore.SetInputMapping(InputMappings.Azerty);
                        break;
                }
                //lighting
                var lightingSettingsModel = m_viewerModel.GetAdapter<LightingSettingsModel>();
                if (lightingSettingsModel != null)
                {
                    lightingSettingsModel.VolumeShininess = EvePreferences.Light.VolumeShininess;
                    lightingSettingsModel.GeometryShininess = EvePreferences.Light.GeometryShininess;
                }
            }
        }


        /// <summary>
        /// Sets up the model from the preferences without taking the lock used by ApplyPreferences.
        /// </summary>
        internal void LoadFromPreferences()
        {
            //rendermode
            RenderSettingsModel renderModel = m_viewerModel.GetAdapter<RenderSettingsModel>();
            if (renderModel != null) { 
                // The stored render mode is matched by name to the viewer's RenderMode; a name
                // with no match falls back to Mip.
                renderModel.RenderMode = Enum.TryParse(EvePreferences.Rendermode.ToString(), out viewer.RenderMode renderMode) ? renderMode : viewer.RenderMode.Mip;
            }

            SetBackground(EvePreferences.BackgroundColor, EvePreferences.BackgroundGradient);
            SetMeasurebox(EvePreferences.MeasureboxOutline,EvePreferences.MeasureboxGrid, EvePreferences.MeasureboxScale, EvePreferences.MeasureboxText);
            SetCentroidScalingFactor(EvePreferences.CentroidSize);
            // Assigning through the property writes the value back into EvePreferences.
            this.GpuCachingStrategy = EvePreferences.GpuCachingStrategy;
        }
    }
}
