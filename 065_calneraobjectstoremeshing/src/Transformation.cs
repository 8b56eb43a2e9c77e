/*
 * Plain translation, scale and Euler angle fields; Identity sets Scale to one because a default
 * struct has zero scale.
 */
using SharpDX;

namespace calnera.objectstore.meshing;

public struct Transformation
{
    public Vector3 Translate;
    public Vector3 Scale;
    public Vector3 EulerAngles;

    public static Transformation Identity { get {
            return new Transformation()
            {
                Translate = Vector3.Zero,
                Scale = Vector3.One,
                EulerAngles = Vector3.Zero,
            };
    } }
}
