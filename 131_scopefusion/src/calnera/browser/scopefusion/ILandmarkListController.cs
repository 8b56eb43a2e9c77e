/*
 * Declares the operations a landmark list controller offers a column adapter: reading a landmark
 * label by index, adding or removing one or all landmarks, reacting to a reordering, and checking
 * in advance whether an add can happen. Every member receives the adapter that triggered it as
 * source, so one controller can serve several columns.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using calnera.Core.Model3D.ShareUI;
using calnera.Core.Model3D.ShareUI.Adapters;
using calnera.Core.Messages;
using CalneraObjectStore = calnera.Capability.ObjectStore;
using calnera.Model.LandmarkRegistration;
using calnera.ScopeFusion.Plugin.Service;


namespace calnera.browser.scopefusion
{
    internal interface ILandmarkListController
    {
        String getLandmarkLabel(LandmarkColumnAdapter source, int idx);

		bool AddLandmark(LandmarkColumnAdapter source);

		bool AddAllLandmarks(LandmarkColumnAdapter source);

		bool RemoveAllLandmarks(LandmarkColumnAdapter source);

		bool RemoveLandmark(LandmarkColumnAdapter source);

        void OnOrderChange(LandmarkColumnAdapter source);

        /// <summary>
        /// These checks pair with AddLandmark and AddAllLandmarks and can be asked before calling
        /// them.
        /// </summary>
        bool IsAddLandmarkPossible(LandmarkColumnAdapter source);

        bool IsAddAllLandmarksPossible(LandmarkColumnAdapter source);
    }
}
