/*
 * Holds the bindable state of one compartment node in the editor's node list: its input tag,
 * indent depth, compartment settings, and flags for validity and for which move, customize and
 * remove actions apply. Each property raises PropertyChanged so bound views refresh. Every setter
 * except Settings raises it only when the value actually changes. Assigning Settings also derives
 * the mode icon and description text from the settings' mode flags, and those raise their own
 * notifications.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using calnera.analysis.core;
using analysis.operations.ui.Properties;

namespace analysis.operations.ui.coloc {
using Resources = analysis.operations.ui.Properties.Resources;
    internal class CompartmentNodeItem : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        private ObjectTagIdentifier m_input;
        private int m_indent;
        private calnera.analysisoperations.coloc.CompartmentNodeSettings m_settings;
        /// <summary>
        /// The image and the description both start as InsideIntersecting, so the icon and its text
        /// agree before Settings is first assigned.
        /// </summary>
        private Image m_compartmentModeImage = Resources.compInsideIntersecting;
        private string m_compartmentModeDescription = GetCompartmentDescriptionString(calnera.analysisoperations.coloc.CompartmentMode.InsideIntersecting);
        private bool m_isValid = true;
        private bool m_canMoveLeft;
        private bool m_canMoveRight;
        private bool m_canCustomizeOutput;
        private bool m_hasCustomizedOutput;
        private bool m_isRemovable;

        /// <summary>
        /// Nesting depth counted in steps. IndentToPixelConverter in this namespace turns each step
        /// into 24 pixels.
        /// </summary>
        public int Indent {
            get {
                return m_indent;
            }
            set {
                if (m_indent != value) {
                    m_indent = value;
                    OnPropertyChanged(nameof(Indent));
                }
            }
        }

        public ObjectTagIdentifier Input {
            get {
                return m_input;
            }
            set {
                if (m_input != value) {
                    m_input = value;
                    OnPropertyChanged(nameof(Input));
                }
            }
        }

        /// <summary>
        /// Tests each flag in the fixed order inside, intersecting, close. For example, a mode
        /// combining Inside and Close gives "Configure compartment: inside, close". A mode with
        /// none of these flags yields the prefix with nothing after it.
        /// </summary>
        private static string GetCompartmentDescriptionString(calnera.analysisoperations.coloc.CompartmentMode mode) {

            var resultList = new List<string>();
            if (mode.HasFlag(calnera.analysisoperations.coloc.CompartmentMode.Inside)) {
                resultList.Add("inside");
            }
            if (mode.HasFlag(calnera.analysisoperations.coloc.CompartmentMode.Intersecting)) {
                resultList.Add("intersecting");
            }
            if (mode.HasFlag(calnera.analysisoperations.coloc.CompartmentMode.Close)) {
                resultList.Add("close");
            }

            return "Configure compartment: " + string.Join(", ", resultList);
        }

        public calnera.analysisoperations.coloc.CompartmentNodeSettings Settings {
            get {
                return m_settings;
            }
            // Unlike the other setters, this always notifies, even when the same object is
            // assigned again. The value must not be null, because Modes is read right after the
            // notification.
            set {
                m_settings = value;
                OnPropertyChanged(nameof(Settings));

                // Matches exact values, so only the seven listed single and combined modes get an
                // icon. Any other value clears the image to null, while the description is still
                // recomputed below.
                switch (m_settings.Modes) {
                    case calnera.analysisoperations.coloc.CompartmentMode.Inside: {
                            CompartmentModeImage = Resources.compInside;
                            break;
                        }
                    case calnera.analysisoperations.coloc.CompartmentMode.Intersecting: {
                            CompartmentModeImage = Resources.compIntersecting;
                            break;
                        }
                    case calnera.analysisoperations.coloc.CompartmentMode.Close: {
                            CompartmentModeImage = Resources.compClose;
                            break;
                        }
                    case calnera.analysisoperations.coloc.CompartmentMode.InsideIntersecting: {
                            CompartmentModeImage = Resources.compInsideIntersecting;
                            break;
                        }
                    case calnera.analysisoperations.coloc.CompartmentMode.InsideClose: {
                            CompartmentModeImage = Resources.compInsideClose;
                            break;
                        }
                    case calnera.analysisoperations.coloc.CompartmentMode.IntersectingClose: {
                            CompartmentModeImage = Resources.compIntersectingClose;
                            break;
                        }
                    case calnera.analysisoperations.coloc.CompartmentMode.InsideIntersectingClose: {
                            CompartmentModeImage = Resources.compInsideIntersectingClose;
                            break;
                        }
                    default: {
                            CompartmentModeImage = null;
                            break;
                        }
                }

                CompartmentModeDescription = GetCompartmentDescriptionString(m_settings.Modes);
            }
        }

        /// <summary>
        /// Set by the owning code rather than computed here. The item only stores each flag and
        /// notifies the view when it changes.
        /// </summary>
        public bool CanMoveLeft {
            get {
                return m_canMoveLeft;
            }
            set {
                if (m_canMoveLeft != value) {
                    m_canMoveLeft = value;
                    OnPropertyChanged(nameof(CanMoveLeft));
                }
            }
        }

        public bool CanMoveRight {
            get {
                return m_canMoveRight;
            }
            set {
                if (m_canMoveRight != value) {
                    m_canMoveRight = value;
                    OnPropertyChanged(nameof(CanMoveRight));
                }
            }
        }

        public Image CompartmentModeImage {
            get {
                return m_compartmentModeImage;
            }
            set {
                if (m_compartmentModeImage != value) {
                    m_compartmentModeImage = value;
                    OnPropertyChanged(nameof(CompartmentModeImage));
                }
            }
        }

        public string CompartmentModeDescription {
            get {
                return m_compartmentModeDescription;
            }
            set {
                if (m_compartmentModeDescription != value) {
                    m_compartmentModeDescription = value;
                    OnPropertyChanged(nameof(CompartmentModeDescription));
                }
            }
        }

        public bool IsValid {
            get {
                return m_isValid;
            }
            set {
                if (m_isValid != value) {
                    m_isValid = value;
                    OnPropertyChanged(nameof(IsValid));
                }
            }
        }

        public bool CanCustomizeOutput { 
            get {
                return m_canCustomizeOutput;
            }
            set {
                if (m_canCustomizeOutput != value) {
                    m_canCustomizeOutput = value;
                    OnPropertyChanged(nameof(CanCustomizeOutput));
                }
            }
        }

        public bool HasCustomizedOutput {
            get {
                return m_hasCustomizedOutput;
            }
            set {
                if (m_hasCustomizedOutput != value) {
                    m_hasCustomizedOutput = value;
                    OnPropertyChanged(nameof(HasCustomizedOutput));
                }
            }
        }

        public bool IsRemovable {
            get {
                return m_isRemovable;
            }
            set {
                if (m_isRemovable != value) {
                    m_isRemovable = value;
                    OnPropertyChanged(nameof(IsRemovable));
                }
            }
        }

        /// <summary>
        /// Shared by every setter. With no subscribers the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
