/*
 * Morphology filter whose constructor fills the settings object with radius 4, erosion and a
 * sphere element, and whose three properties read and write that object directly. Each setter
 * stores a value only when it differs from the current one and then clears the cached processing
 * properties. The next property query therefore recomputes them with the new settings.
 */
using calnera.analysis.core;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.analysis.imageToImage {

   public class MorphologyImageToImageFilter : ImageToImageFilter {
      public MorphologyImageToImageFilter() : base(ImageToImageIdentifiers.MorphologyFiltedId) {
         m_settings = new MorphologySettings {
            Radius = 4,
            Filter = MorphologyFilter.Erosion,
            Shape = StructuringElement.Sphere
         };
      }

      public MorphologyFilter Filter {
         // The cast relies on the constructor having stored MorphologySettings in m_settings.
         get => (m_settings as MorphologySettings)!.Filter;
         set {
            if (Filter != value) {
               (m_settings as MorphologySettings)!.Filter = value;
               CleanProcessingPropertiesBuffer();
            }
         }
      }

      public double Radius {
         get => (m_settings as MorphologySettings)!.Radius;
         set {
            // An exact double comparison; assigning the same radius keeps the cached properties.
            if (Radius != value) {
               (m_settings as MorphologySettings)!.Radius = value;
               CleanProcessingPropertiesBuffer();
            }
         }
      }

      public StructuringElement Shape {
         get => (m_settings as MorphologySettings)!.Shape;
         set {
            if (Shape != value) {
               (m_settings as MorphologySettings)!.Shape = value;
               CleanProcessingPropertiesBuffer();
            }
         }
      }
   }

}
