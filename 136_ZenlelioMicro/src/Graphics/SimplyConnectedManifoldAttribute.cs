using System;
using EditorBrowsableAttribute = System.ComponentModel.EditorBrowsableAttribute;
using EditorBrowsableState = System.ComponentModel.EditorBrowsableState;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Annotation attribute for classes that implement a simply connected
    /// manifold. The dimensionality of the manifold can be specified (1=curve,
    /// 2=surface, 3=volume).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class SimplyConnectedManifoldAttribute : Attribute
    {
        #region Public Properties
        /// <summary>
        /// Dimensionality specifier.
        /// <list type="">
        ///   <item>1 => a curve</item>
        ///   <item>2 => a Surface</item>
        ///   <item>3 => a volume</item>
        /// </list>
        /// </summary>
        public int Dimension
        {
          get
            {
              return dimension;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SimplyConnectedManifoldAttribute"/> class.
        /// </summary>
        /// <param name="dimension">The dimension of the manifold.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        ///   <para><paramref name="dimension"/> is smaller than 1.</para>
        /// </exception>
        /// <summary>
        /// Initializes a new instance of the <see cref="SimplyConnectedManifoldAttribute"/> class
        /// for a curve (dimension 1).
        /// </summary>
        public SimplyConnectedManifoldAttribute()
            : this(1)
        {
        }

        public SimplyConnectedManifoldAttribute(int dimension)
        {
            // Dimension 1 is a curve, 2 a surface and 3 a volume. Values below 1 are rejected, but
            // no upper limit is enforced.
            if (dimension < 1)
                throw new ArgumentOutOfRangeException("dimension");

            this.dimension = dimension;
        }

        #endregion

        private readonly int dimension;
    }
}
