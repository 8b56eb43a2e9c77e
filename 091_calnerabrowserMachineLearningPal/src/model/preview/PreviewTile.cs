/*
 * Holds a tile's fixed X/Y position and two status flags, one for probabilities and one for
 * features. Both flags start false and can be set directly or through the setters.
 */
namespace calnera.browser.MachineLearningPalette.model.preview {
    class PreviewTile {
        public readonly int X;
        public readonly int Y;
        public bool StatusProbs;
        public bool StatusFeatures;

        public PreviewTile(int x, int y) {
            this.X = x;
            this.Y = y;
        }

        public void SetProbsStatus(bool status) {
            this.StatusProbs = status;
        }

        public void SetFeatureStatus(bool status) {
            this.StatusFeatures = status;
        }
    }
}
