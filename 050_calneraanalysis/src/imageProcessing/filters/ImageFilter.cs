/*
 * Base for filter steps that publishes preview layer descriptions and caches the processing
 * properties its subclasses compute. ProcessingProperties calls ProcessingPropertiesCore only when
 * the buffering state reports a change in pixel size, pixel type or settings, then records the new
 * inputs. Subclasses call CleanProcessingPropertiesBuffer after a settings change to force a new
 * computation on the next request.
 */
using calnera.analysis.design;
using calnera.analysis.imageProcessing.processing;
using calnera.ImageAbstraction;
using calnera.processing.execution;
using calnera.analysis.preview;

namespace calnera.analysis.imageProcessing.filters {

    public abstract class ImageFilter : BaseProcessingStep {

        #region PreviewLayer Identifier

        public abstract PreviewLayerDescription[] PreviewLayerDescriptions { get; }

        #endregion

        #region ProcessingProperties

        ProcessingProperties m_processingProperties;
        ProcessingPropertiesBufferingState m_processingPropertiesState = new ProcessingPropertiesBufferingState();

        protected abstract ProcessingProperties ProcessingPropertiesCore(PixelSize pixelSize, PixelType pixelType);

        public ProcessingProperties ProcessingProperties(PixelSize pixelSize, PixelType pixelType) {
            if (!m_processingPropertiesState.IsUpToDate(pixelSize, pixelType)) {
                m_processingProperties = ProcessingPropertiesCore(pixelSize, pixelType);
                m_processingPropertiesState.Update(pixelSize, pixelType);
            }
            return m_processingProperties;
        }

        protected void CleanProcessingPropertiesBuffer() {
            m_processingPropertiesState.SettingsChanged();
        }

        #endregion

        #region culling

        /// <summary>
        /// ImageOperation.Run reads this after processing: Maximized sets full output ranges,
        /// Custom defers to the operation, and this default leaves ranges unchanged.
        /// </summary>
        public virtual ColorRangeAdaptationMode ColorRangeAdaptation { get { return ColorRangeAdaptationMode.None; } }

        #endregion
    }
}
