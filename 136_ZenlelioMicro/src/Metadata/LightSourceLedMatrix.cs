/*
 * Wraps a matrix object that is reached only through reflection and the IXPersistable interface.
 * The parameterless constructor obtains the matrix named by MatrixSource and throws if that fails.
 * The other constructor wraps an existing object. LoadFromXml and SaveToXml forward to the wrapped
 * object's methods of the same names and do nothing when no matrix is held.
 */
namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.Reflection;

    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Helper class that wraps the Led intensity matrix, which is created and persisted via reflection.
    /// </summary>
    public class LightSourceLedMatrix : IXPersistable
    {
        #region Constants and Fields

        /// <summary>
        /// Holds two parts separated by ';'. The constructor's error message reports the part
        /// before the separator.
        /// </summary>
        private const String MatrixSource = "Zenlelio.Micro.Processing;Zenlelio.Micro.Processing.Numerics.Matrix";

        private IXPersistable intensityMatrix;

        #endregion

        #region Constructors and Destructors

        public LightSourceLedMatrix()
        {
            // Both a null result and an object that is not IXPersistable become null here and lead
            // to the exception below. A successfully constructed instance therefore always holds a
            // matrix.
            this.intensityMatrix = Helpers.ObjectFromSource(LightSourceLedMatrix.MatrixSource) as IXPersistable;
            if (this.intensityMatrix == null)
            {
                throw new Exception("Unavailable assembly: " + LightSourceLedMatrix.MatrixSource.Split(';')[0]);
            }
        }

        public LightSourceLedMatrix(object matrix)
        {
            // An argument that is not IXPersistable leaves the field null. Loading and saving then
            // do nothing, and IntensityMatrix returns null.
            this.intensityMatrix = matrix as IXPersistable;
        }

        #endregion

        #region Public Properties

        public IXPersistable IntensityMatrix
        {
            get
            {
                return this.intensityMatrix;
            }
        }

        #endregion

        #region IXLoadable Members

        /// <summary>
        /// Loads the *aim.xml.
        /// </summary>
        /// <param name="st">A image's IXStorage</param>
        public void LoadFromXml(IXStorage st)
        {
            if (this.intensityMatrix != null)
            {
                // Looks up the public LoadFromXml on the matrix's runtime type by name and invokes
                // it with the storage. Exceptions thrown inside arrive wrapped in
                // TargetInvocationException.
                this.intensityMatrix.GetType().GetMethod("LoadFromXml").Invoke(this.intensityMatrix, new[]
                    {
                        st
                    });
            }
        }

        /// <summary>
        /// Saves the *aim.xml.
        /// </summary>
        /// <param name="st">A image's IXStorage</param>
        public void SaveToXml(IXStorage st)
        {
            if (this.intensityMatrix != null)
            {
                // Uses the same reflective dispatch as loading, calling the matrix's SaveToXml on
                // the given storage.
                this.intensityMatrix.GetType().GetMethod("SaveToXml").Invoke(this.intensityMatrix, new[]
                    {
                        st
                    });
            }
        }

        #endregion
    }
}
