/*
 * Binds a RegistrationTransformation to a source volume and an output volume, together with an
 * interpolation mode and a description. The converter hands the InterpolationMode type to
 * DescriptionEnumConverter.
 */
using calnera.alignment;

using calnera.browser;
namespace calnera.geometry.transformation
{
    public class InterpolationModeEnumConverter : DescriptionEnumConverter
    {
        public InterpolationModeEnumConverter() : base(typeof(InterpolationMode))
        {
        }
    }   

    public partial class AffineTransformation
    {
        public AffineTransformation(RegistrationTransformation transformation)
        {
            // Keeps the given transformation object itself, so later changes to it are seen here.
            // Interpolation starts as LINEAR.
            m_transformation = transformation;
            m_interpolation = InterpolationMode.LINEAR;
        }
        public virtual void setSource(VolumeData input)
        {
            m_input = input;
        }
        public virtual void setOutput(VolumeData output)
        {
            m_output = output;
        }

        public void setInterpolationMode(InterpolationMode interpolation)
        {
            m_interpolation = interpolation;
        }

        public void setDescription(string m_description)
        {
            // The parameter has the same name as the field, so this. is needed to reach the field.
            this.m_description = m_description;
        }

        protected VolumeData m_input;  // original volume
        protected VolumeData m_output;  // resampled volume
        protected InterpolationMode m_interpolation; // wanted degree of interpolation
        protected string m_description;
        protected RegistrationTransformation m_transformation;

    }
    
}
