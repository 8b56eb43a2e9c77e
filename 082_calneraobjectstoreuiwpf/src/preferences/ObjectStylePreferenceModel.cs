/*
 * View model for the object style preference page. It holds 2D and 3D opacity as whole percentages
 * and holds visualization and material as list indices. Each setter raises PropertyChanged only
 * when the value really changes, which keeps the bound controls in sync without extra
 * notifications. The page fills the model from the stored defaults and reads it back on apply; the
 * model itself does no range checking.
 */
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.wpf.preferences
{
    internal class ObjectStylePreferenceModel : PropertyChangedModel
    {
        private int m_opacity2D;
        private int m_visualization2D;
        private int m_opacity3D;
        private int m_visualization3D;
        private int m_material;

        /// <summary>
        /// This value is read from the product on every access and never stored, and no change
        /// notification is raised for it.
        /// </summary>
        public bool IsVR =>  Browser.Product.IsVR;

        public int Opacity2D
        {
            get => m_opacity2D;
            set
            {
                // Comparing before assigning means that setting the same value, as the page's
                // object initializer may do, raises no notification.
                if (m_opacity2D != value)
                {
                    m_opacity2D = value;
                    OnPropertyChanged(nameof(Opacity2D));
                }
            }
        }

        public int Visualization2D
        {
            get => m_visualization2D;
            set
            {
                if (m_visualization2D != value)
                {
                    m_visualization2D = value;
                    OnPropertyChanged(nameof(Visualization2D));
                }
            }
        }

        public int Opacity3D
        {
            get => m_opacity3D;
            set
            {
                if (m_opacity3D != value)
                {
                    m_opacity3D = value;
                    OnPropertyChanged(nameof(Opacity3D));
                }
            }
        }

        public int Visualization3D
        {
            get => m_visualization3D;
            set
            {
                if (m_visualization3D != value)
                {
                    m_visualization3D = value;
                    OnPropertyChanged(nameof(Visualization3D));
                }
            }
        }

        public int Material
        {
            get => m_material;
            set
            {
                if (m_material != value)
                {
                    m_material = value;
                    OnPropertyChanged(nameof(Material));
                }
            }
        }
    }
}
