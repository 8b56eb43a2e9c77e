using calnera.analysis.classifier;
using System.Drawing;

using calnera.ImageAbstraction;
using System.Linq;
using static calnera.Browser;
using calnera.browser.image;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.operation.scikit;
// using calnera.browser.MachineLearningPalette.model.trainingPixel; // a namespace this code base lacks; nothing of it is used
using calnera.browser.jobs;
using calnera.browser.MachineLearningPalette.Resources;
using static calnera.analysis.classifier.operation.scikit.ClassifierOperationsHelper;
using calnera.ipl;
// using calnera.Classifier.Algorithm; // a namespace this code base lacks; nothing of it is used
// using calnera.browser.MachineLearningPalette.util; // a namespace this code base lacks; nothing of it is used

namespace calnera.browser.MachineLearningPalette.model.preview
{
    public class RequestConverter
    {
        public static PreviewDetails ConvertToPreviewDetails(PreviewRequest req)
        {
            PreviewDetails details = new PreviewDetails();

            details.Use3DFeatures = ((MLOnnxBaseClassifier)req.Classifier).Uses3DFeatures;
            details.ClassToThreshold = req.ProbabilityClassIndex;
            details.ZoomedPreview = req.ZoomedPreview;
            details.PreviewZoom = req.PreviewZoom;
            details.FeatureZoom = req.FeatureZoom;

            // Zoomed previews read within the visible view bounds; full previews read within the
            // scope bounds.
            if (details.ZoomedPreview)
            {
                details.MaxReadBounds = req.MaxViewBounds;
            }
            else
            {
                details.MaxReadBounds = req.ScopeBounds;
            }

            details.TileBounds = req.Region;

            // region is intersected with max read bounds
            Rectangle readableArea = details.TileBounds;
            // Clips the tile to readable bounds; a tile entirely outside becomes an empty
            // rectangle.
            readableArea.Intersect(details.MaxReadBounds);
            details.TileBounds = readableArea;

            return details;
        }
    }
}
