/*
 * Base class for tool models, exposing observable enabled, active, flat-design, icon-path and
 * description properties. Each setter stores and raises PropertyChanged only when the value
 * actually changes. Setting IsActive also calls the Activate or Deactivate hook before notifying.
 */
using System;
using System.ComponentModel;

using Vision.Wpf.Controls;

namespace calnera.analysis.ui.wpf.tools {

    public class ToolModelBase : PropertyChangedModel, IToolModel {

        protected bool m_isEnabled;
        public bool IsEnabled { 
            get { return m_isEnabled; } 
            set {
                // Assigning the current value raises no notification.
                if (value == IsEnabled) { return; }
                m_isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        protected bool m_isActive;
        public bool IsActive {
            get { return m_isActive; }
            set {
                if (value == IsActive) { return; }
                m_isActive = value;
                // A hook that clears IsActive itself re-enters this setter. Listeners then get the
                // inner notification first and the outer one second, and both read the final
                // value.
                if (m_isActive) {
                    Activate();
                } else {
                    Deactivate();
                }
                OnPropertyChanged("IsActive");
            }
        }

        protected bool m_useFlatDesign;
        public bool UseFlatDesign {
            get { return m_useFlatDesign; }
            set {
                if (value == UseFlatDesign) { return; }
                m_useFlatDesign = value;
                OnPropertyChanged("UseFlatDesign");
            }
        }

        protected String m_image = string.Empty;
        public String Image {
            get { return m_image; }
            set {
                if (value == Image) { return; }
                m_image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        protected String m_description = string.Empty;
        public String Description { 
            get { return m_description; }
            set {
                if (value == Description) { return; }
                m_description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Hook for subclasses; runs when IsActive becomes true, and does nothing here.
        /// </summary>
        protected virtual void Activate() {
        }

        protected virtual void Deactivate() {
        }

    }
}
