/*
 * Declares the landmark list operations a controller offers: label lookup, adding, removing,
 * reordering and checks on whether adding is possible. Each call receives the requesting
 * LandmarkColumnAdapter as source.
 */
namespace calnera.browser.scopefusion
{
    internal interface ILandmarkListController
    {
        /// <summary>
        /// Returns the label for the entry at idx in source.
        /// </summary>
        string getLandmarkLabel(LandmarkColumnAdapter source, int idx);

        bool AddLandmark(LandmarkColumnAdapter source);

        bool AddAllLandmarks(LandmarkColumnAdapter source);

        bool RemoveAllLandmarks(LandmarkColumnAdapter source);

        bool RemoveLandmark(LandmarkColumnAdapter source);

        void OnOrderChange(LandmarkColumnAdapter source);

        bool IsAddLandmarkPossible(LandmarkColumnAdapter source);

        bool IsAddAllLandmarksPossible(LandmarkColumnAdapter source);
    }
}
