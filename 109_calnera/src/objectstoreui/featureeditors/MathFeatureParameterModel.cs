/*
 * Holds the display state for one math feature parameter and the feature member bound to it,
 * raising change notifications through the base model's SetProperty. Setting Parameter also
 * rebuilds ParameterLabel, and SetFeature derives Description from the chosen feature member.
 */
using System.Linq;
using calnera.objectstore.features;

namespace calnera.objectstoreui.featureeditors
{
    public class MathFeatureParameterModel : Vision.Wpf.Controls.PropertyChangedModel
    {
        public IFeatureDescriptor<IFeature>? Feature;
        public string? Member;

        private string m_parameter;

        public string Parameter
        {
            get => m_parameter;
            set
            {
                // ParameterLabel has no notification of its own, so it is rebuilt and announced
                // here only when SetProperty reports that Parameter changed; for example "Width"
                // gives "Width: ".
                if (SetProperty(ref m_parameter, value))
                {
                    ParameterLabel = value + ": ";
                    OnPropertyChanged(nameof(ParameterLabel));
                }
            }
        }

        private ParameterType m_type;
        public ParameterType Type
        {
            get => m_type;
            set => SetProperty(ref m_type, value);
        }

        public string ParameterLabel { get; set; }

        private string m_description;

        public string Description
        {
            get => m_description;
            set => SetProperty(ref m_description, value);
        }

        public void SetFeature(IFeatureDescriptor<IFeature> feature, string member)
        {
            if (feature is null)
            {
                Feature = null;
                Description = null;
                Description = null;
            }
            else
            {
                Feature = feature;
                Member = member;
                // Joins the matching member's description and the feature name; a member name with
                // no match yields ", " followed by the feature name.
                Description = string.Format("{0}, {1}", Feature.GetFeatureMemberInfos().FirstOrDefault(i => i.Name == member)?.Description, Feature.Name);
            }
        }
    }
}
