using System;
using System.Reflection;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Encapsulates metadata concerning multi-view processing
    /// </summary>
    public class MultiviewParameter : IXPersistable
    {
        private const string MvpSource = "Zenlelio.Micro.Processing;Zenlelio.Micro.Processing.TransformableItemsCollection";

        private IXPersistable parameter;

        /// <summary>
        /// Constructs a new Multiview parameter
        /// </summary>
        public MultiviewParameter()
        {
            // The parameter object is created by reflection from the processing library named in
            // MvpSource.
            this.parameter = Helpers.ObjectFromSource(MvpSource) as IXPersistable;
            if (this.parameter == null)
            {
                // Failing fast here keeps this constructor from leaving parameter null.
                throw new Exception("Unavailable assembly: " + MvpSource.Split(';')[0]);
            }
        }

        /// <summary>
        /// Constructs a new Multiview parameter
        /// </summary>
        public MultiviewParameter(object transformableItemsCollection)
        {
            // An object that is not IXPersistable leaves parameter null, and the methods below
            // then do nothing.
            this.parameter = transformableItemsCollection as IXPersistable;
        }

        /// <summary>
        /// Constructs a new Multiview parameter
        /// </summary>
        public MultiviewParameter(ImageDocument image, int chnIndex)
        {
            if (image.Metadata.Information.HasProcessing && image.Metadata.Information.Processing.HasMVM)
            {
                int tileCount = image.Bounds.SizeC;
                // Per-channel transforms are keyed like "C2" only when the image has more than one
                // channel; otherwise the key is null.
                string subsetKey = (tileCount > 1) ? "C" + chnIndex : null;
                this.parameter = image.Metadata.Information.Processing.MVM.GetRotationTransforms(subsetKey);
            }
        }

        /// <summary>
        /// Gets the multiview parameter.
        /// </summary>
        public IXPersistable Parameter
        {
            get
            {
                return this.parameter;
            }
        }

        /// <summary>
        /// Gets a transformation transmission.
        /// </summary>
        /// <param name="subsetKey">The subset key.</param>
        /// <returns></returns>
        public IXPersistable GetRotationTransforms(string subsetKey)
        {
            if (this.parameter == null)
            {
                return null;
            }

            // Called by reflection because the concrete type lives in an optional assembly not
            // referenced here.
            MethodInfo m = this.parameter.GetType().GetMethod("GetRotationTransforms");
            return m.Invoke(this.parameter, new object[] { subsetKey }) as IXPersistable;
        }

        /// <summary>
        /// Loads my internals from xml
        /// </summary>
        /// <param name="st"></param>
        public void LoadFromXml(IXStorage st)
        {
            if (this.parameter != null)
            {
                MethodInfo m = this.parameter.GetType().GetMethod("LoadFromXml");
                m.Invoke(this.parameter, new object[] { st });
            }
        }

        /// <summary>
        /// Saves my internals to xml
        /// </summary>
        /// <param name="st"></param>
        public void SaveToXml(IXStorage st)
        {
            if (this.parameter != null)
            {
                MethodInfo m = this.parameter.GetType().GetMethod("SaveToXml");
                m.Invoke(this.parameter, new object[] { st });
            }
        }
    }
}
