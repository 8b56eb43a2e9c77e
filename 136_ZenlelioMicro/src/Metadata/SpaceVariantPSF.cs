using System;
using System.Reflection;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Gathers together metadata about a space variant PSF.
    /// </summary>
    /// <remarks>
    /// This is used by internal processing modules, and thus:
    ///  - no XML-schema migration required,
    ///  - no ImageMetaDataSchema version-handling for releasing, upgrading or downgrading libraries.
    /// </remarks>
    public class SpaceVariantPSF : IXPersistable
    {
        private const string MatrixSource = "Zenlelio.Micro.Processing;Zenlelio.Micro.Processing.Numerics.Matrix";

        private IXPersistable pcaCoefficients;

        private SubsetBounds pcaBounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpaceVariantPSF"/> class.
        /// </summary>
        public SpaceVariantPSF()
        {
            this.pcaBounds = new SubsetBounds();
            // The coefficient matrix type comes by reflection from the optional processing
            // library.
            this.pcaCoefficients = Helpers.ObjectFromSource(MatrixSource) as IXPersistable;

            if (this.pcaCoefficients == null)
            {
                // We need to handle missing assemblies. Providing fall back options is not sufficient and of limited use since provided libs do not memeber reflected methods.
                throw new Exception("Unavailable assembly: " + MatrixSource.Split(';')[0]);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpaceVariantPSF"/> class.
        /// </summary>
        /// <param name="matrix">The PCA coefficients</param>
        /// <param name="bounds">The PCA bounds.</param>
        public SpaceVariantPSF(object matrix, SubsetBounds bounds)
        {
            // Either argument may be null; load and save then skip that part.
            this.pcaBounds = bounds;
            this.pcaCoefficients = matrix as IXPersistable;
        }

        /// <summary>
        /// Returns the PCA coefficients.
        /// This value may or may not be available.
        /// </summary>
        public IXPersistable PcaCoefficients
        {
            get
            {
                return this.pcaCoefficients;
            }
        }

        /// <summary>
        /// Returns the PCA bounds.
        /// This value may or may not be available.
        /// </summary>
        public SubsetBounds PcaBounds
        {
            get
            {
                return this.pcaBounds;
            }
        }

        /// <summary>
        /// Loads the content of this store from the given XML storage.
        /// </summary>
        /// <param name="st">The XML storage to load the content from.</param>
        public void LoadFromXml(IXStorage st)
        {
            if (this.pcaBounds != null)
            {
                // Bounds and coefficients read from the same storage element, bounds first.
                this.pcaBounds.LoadFromXml(st);
            }

            if (this.pcaCoefficients != null)
            {
                // Invoked by reflection since the matrix type is only known at run time.
                var method = this.pcaCoefficients.GetType().GetMethod("LoadFromXml");
                method.Invoke(this.pcaCoefficients, new object[] { st });
            }
        }

        /// <summary>
        /// Saves the content of this store to the given XML storage.
        /// </summary>
        /// <param name="st">The XML storage to save this story to.</param>
        public void SaveToXml(IXStorage st)
        {
            if (this.pcaBounds != null)
            {
                // The bounds are written before the coefficients, matching the load order.
                this.pcaBounds.SaveToXml(st);
            }

            if (this.pcaCoefficients != null)
            {
                var method = this.pcaCoefficients.GetType().GetMethod("SaveToXml");
                method.Invoke(this.pcaCoefficients, new object[] { st });
            }
        }
    }
}
