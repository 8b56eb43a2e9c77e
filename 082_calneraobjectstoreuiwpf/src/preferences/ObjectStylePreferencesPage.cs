/*
 * Preference page that shows the default object style settings in a hosted WPF control and writes
 * them back on apply. Requesting the control loads the current ObjectStyleDefaults into a model on
 * first use, converting opacities to percentages and enums to list indices. Apply converts the
 * values back and stores them. Close disposes the control and drops the model, so the next open
 * reloads from the defaults, and an apply with no control open does nothing.
 */
using calnera.browser;
using calnera.objectstore.styles;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace calnera.objectstoreui.wpf.preferences
{
    /// <summary>
    /// Preference page for object style defaults.
    /// </summary>
    internal class ObjectStylePreferencesPage : PreferencePage
    {
        public const string Path = "Object Style";

        private Control m_control = null;
        private ObjectStylePreferenceModel m_model;

        public string getPreferencePagePath()
        {
            return Path;
        }

        public Control getPreferencePageControl()
        {
            // The host and model are built once per open; repeated calls return the same control,
            // so edits are not lost.
            if (m_control is null)
            {
                m_model = LoadSettings();
                m_control = new ElementHost
                {
                    Child = new ObjectStylePreferences()
                    {
                        DataContext = m_model
                    }
                };

                // Pressing F1 inside the hosted page shows the page's context help, and the event
                // is marked handled.
                m_control.HelpRequested += (s, e) =>
                {
                    BrowserControls.ContextHelpProvider.ShowHelp(4010);
                    e.Handled = true;
                };
            }
            return m_control;
        }

        public void onPreferencePageClose()
        {
            // Clearing both fields makes the next getPreferencePageControl call start again from
            // the stored defaults.
            m_control?.Dispose();
            m_control = null;
            m_model = null;
        }

        public void onPreferencePageApply()
        {
            if (m_model is not null)
            {
                SaveSettings(m_model);
            }
        }

        private static ObjectStylePreferenceModel LoadSettings()
        {
            return new ObjectStylePreferenceModel()
            {
                Opacity2D = FloatToPercent(ObjectStyleDefaults.Opacity2D),
                Visualization2D = VisualizationToIndex(ObjectStyleDefaults.Visualization2D),

                Opacity3D = FloatToPercent(ObjectStyleDefaults.Opacity3D),
                Visualization3D = VisualizationToIndex(ObjectStyleDefaults.Visualization3D),
                Material = MaterialToIndex(ObjectStyleDefaults.TransparencyMode3D),
            };
        }

        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "onPreferencePageApply checks for null")]
        private void SaveSettings(ObjectStylePreferenceModel model)
        {
            // The cast before dividing keeps the fraction: 75 becomes 0.75f, not 0.
            float opacity2D = (float)model.Opacity2D / 100;
            ObjectVisualization visualization2D = ToVisualization(model.Visualization2D);

            float opacity3D = (float)model.Opacity3D / 100;
            ObjectVisualization visualization3D = ToVisualization(model.Visualization3D);
            TransparencyMode transparencyMode3D = ToMaterial(model.Material);

            // The non-short-circuit | evaluates every comparison. Any difference rewrites all five
            // defaults and raises one change notification; if nothing differs, no event fires.
            if (ObjectStyleDefaults.Opacity2D != opacity2D |
                ObjectStyleDefaults.Visualization2D != visualization2D |
                ObjectStyleDefaults.Opacity3D != opacity3D |
                ObjectStyleDefaults.Visualization3D != visualization3D |
                ObjectStyleDefaults.TransparencyMode3D != transparencyMode3D
                )
            {
                ObjectStyleDefaults.Opacity2D = opacity2D;
                ObjectStyleDefaults.Visualization2D = visualization2D;

                ObjectStyleDefaults.Opacity3D = opacity3D;
                ObjectStyleDefaults.Visualization3D = visualization3D;
                ObjectStyleDefaults.TransparencyMode3D = transparencyMode3D;

                ObjectStyleDefaults.RaiseChanged();
            }
        }

        private static int FloatToPercent(float value)
        {
            // Non-finite opacities are shown as 100. Other values are rounded and clamped to 0 to
            // 100, so 0.456 becomes 46 and 1.2 becomes 100.
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                return 100;
            }
            int result = (int)Math.Round(value * 100f);
            return Math.Min(Math.Max(0, result), 100);
        }

        private static int VisualizationToIndex(ObjectVisualization visualization)
        {
            // The index order (0 Default, 1 Filled, 2 Outline) must match ToVisualization; any
            // unknown value is shown as index 0.
            return visualization switch
            {
                ObjectVisualization.Outline => 2,
                ObjectVisualization.Filled => 1,
                ObjectVisualization.Default => 0,
                _ => 0,
            };
        }

        private static ObjectVisualization ToVisualization(int index)
        {
            // Indices outside 0 to 2 fall back to Default.
            return index switch
            {
                0 => ObjectVisualization.Default,
                1 => ObjectVisualization.Filled,
                2 => ObjectVisualization.Outline,
                _ => ObjectVisualization.Default,
            };
        }

        private static int MaterialToIndex(TransparencyMode mode)
        {
            // AlphaToCoverage is shown as index 0, which converts back to Default. If the stored
            // mode is AlphaToCoverage, applying the page unchanged therefore stores Default and
            // counts as a change.
            return mode switch
            {
                TransparencyMode.Glass => 1,
                TransparencyMode.Default => 0,
                TransparencyMode.AlphaToCoverage => 0, // not variant in UI so we don't distinguish from default here.
                _ => 0,
            };
        }

        private static TransparencyMode ToMaterial(int index)
        {
            // Only index 1 gives Glass; every other index gives Default.
            return index switch
            {
                0 => TransparencyMode.Default,
                1 => TransparencyMode.Glass,
                _ => TransparencyMode.Default,
            };
        }
    }
}
