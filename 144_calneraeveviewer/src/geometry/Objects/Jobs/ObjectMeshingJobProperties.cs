/*
 * Captures what a meshing job needs from the viewer model: the document, the object store factory,
 * the storage type, the selection, the scope image, the clipping region, the volume dimension and
 * the tick. These are exposed as readonly fields. FromModel reads all of them in one call, so the
 * job can work from these values without going back to the model.
 */
using Calnera.CoreServices;
using calnera.browser;
using calnera.browser.image;
using calnera.eve.model;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry.objects;
using calnera.ImageAbstraction;
using calnera.objectstore;
using SharpDX;
using System.Collections.Generic;

namespace calnera.eveviewer.geometry.Objects.Jobs
{
    internal class ObjectMeshingJobProperties
    {
        #region Constructor

        public ObjectMeshingJobProperties(Document document, ObjectProvider objectProvider, IImage5D image,
            ClippingRegion roi, Vector3 volumeDimension, int currentT)
        {
            Document = document;
            ObjectStoreFactory = objectProvider.GetObjectStoreFactory();
            StorageType = objectProvider.StorageType;
            // The selection is copied into a new HashSet, so later changes to the provider's
            // selection do not change this set; duplicate ids collapse to one entry.
            SelectedObjectsCopy = new HashSet<long>(objectProvider.SelectedObjectIds);
            Scope = image;
            ROI = roi;
            VolumeDimension = volumeDimension;
            CurrentT = currentT;
        }

        public static ObjectMeshingJobProperties FromModel(EveViewerModel model)
        {
            return new ObjectMeshingJobProperties(model.getDocument(), model.ObjectHandler.ObjectProvider, model.getScope(),
                model.ClippingRegion, model.InternalModel.RenderSettings.GetVolumeDimension(),
                (int)model.getTick());
        }

        #endregion

        #region Properties

        public readonly Document Document;
        public readonly IObjectStoreFactory ObjectStoreFactory;
        public readonly DocumentStorageType StorageType;
        public readonly ISet<long> SelectedObjectsCopy;
        public readonly IImage5D Scope;
        public readonly ClippingRegion ROI;
        public readonly Vector3 VolumeDimension;
        public readonly int CurrentT;

        #endregion

    }
}
