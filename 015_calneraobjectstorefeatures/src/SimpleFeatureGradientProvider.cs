/*
 * Supplies one fixed gradient under a fixed id. The gradient is built once in the constructor from
 * six color stops at offsets 0 to 1 in steps of 0.2. Lookup by id returns it only on an exact
 * match.
 */
using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.objectstore.features;

/// <summary>
/// A very simple gradient provider for features.
/// </summary>
public class SimpleFeatureGradientProvider : IFeaturGradientProvider
{
    /// <summary>
    /// Create a instance of <see cref="SimpleFeatureGradientProvider"/>.
    /// </summary>
    public SimpleFeatureGradientProvider()
    {
        m_gradientDescriptor = Create("{A79E6141-8BB5-4A45-8A6F-736C3ED4C69C}",
                                     (0xFF000000, 0f),
                                     (0xFF0000FF, 0.2f),
                                     (0xFF00FFFF, 0.4f),
                                     (0xFF00FF00, 0.6f),
                                     (0xFFFFFF00, 0.8f),
                                     (0xFFFF0000, 1.0f));

    }

    /// <summary>
    /// Get the default gradient.
    /// </summary>
    public IGradientDescriptor GetDefaultGradient()
    {
        return m_gradientDescriptor;
    }

    /// <summary>
    /// Get the gradient for the given id.
    /// </summary>
    /// <param name="id">The gradient identifier.</param>
    public IGradientDescriptor GetGradientDescriptor(Guid id)
    {
        // Returns null for any other id, so callers must handle an unknown gradient.
        return m_gradientDescriptor.Id == id ? m_gradientDescriptor : null;
    }

    #region private helpers
    static IGradientDescriptor Create(string guid, params (uint color, float offset)[] points)
    {
        // Each uint is cast to int, which keeps its bit pattern, so FromArgb reads it as alpha,
        // red, green and blue bytes.
        var controlPoints = points.Select(x => new GradientPoint(Color.FromArgb((int)x.color), x.offset)).ToArray();
        return new SimpleGradientDescriptor
               {
                   Id = new Guid(guid),
                   Gradient = new ColorGradient
                              {
                                  ControlPoints = controlPoints
                              }
               };
    }
    #endregion

    #region IGradientDescriptor internal implementation
    private class SimpleGradientDescriptor : IGradientDescriptor
    {
        public Guid Id { get; init; }

        public ColorGradient Gradient { get; init; }
    }
    #endregion

    #region private data members
    private readonly IGradientDescriptor m_gradientDescriptor;
    #endregion
}
