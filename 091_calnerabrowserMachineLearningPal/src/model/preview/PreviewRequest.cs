/*
 * Carries the parameters for one preview computation: the classifier, the document and image scope
 * with plane, frame and channels, rectangles for the region in several coordinate spaces, zoom
 * factors, and smoothing and threshold settings.
 */
namespace calnera.browser.MachineLearningPalette.model.preview {
    public class PreviewRequest {
        public double PreviewZoom;
        public double FeatureZoom;
        public calnera.analysis.classifier.classifier.model.MLOnnxInMemoryClassifier? Classifier;
        public Document? Document;
        public calnera.ImageAbstraction.IImage5D? Scope;
        public System.Drawing.Rectangle ScopeBounds;
        public int Plane;
        public int Frame;
        public System.Collections.Generic.List<int>? Channels;
        public System.Drawing.Rectangle Region;
        public System.Drawing.Rectangle ZoomedRegion;
        public System.Drawing.Rectangle MaxViewBounds;
        public bool ZoomedPreview;
        public System.Drawing.Rectangle ImageBounds;

        public double Smoothing;
        public double Threshold;
        public int ProbabilityClassIndex = 0;

        public double ViewerZoom;

        public PreviewRequest() { }

        /// <summary>
        /// Shallow copy: Classifier, Document, Scope and the Channels list are shared with the
        /// original, so changing that list changes both requests. ViewerZoom is not assigned here,
        /// so a copy starts with 0.
        /// </summary>
        public PreviewRequest CreateCopy() {
            return new PreviewRequest() {
                Classifier = this.Classifier,
                Document = this.Document,
                Scope = this.Scope,
                ScopeBounds = this.ScopeBounds,
                Plane = this.Plane,
                Frame = this.Frame,
                Channels = this.Channels,
                Region = this.Region,
                ZoomedRegion = this.ZoomedRegion,
                MaxViewBounds = this.MaxViewBounds,
                ImageBounds = this.ImageBounds,
                Smoothing = this.Smoothing,
                Threshold = this.Threshold,
                ProbabilityClassIndex = this.ProbabilityClassIndex,
                ZoomedPreview = this.ZoomedPreview,
                PreviewZoom = this.PreviewZoom,
                FeatureZoom = this.FeatureZoom
            };
        }
    }
}
