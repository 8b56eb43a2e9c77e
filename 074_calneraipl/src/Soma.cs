namespace calnera.ipl;

/// <summary>
/// Represents a soma with a position and radius in 3D space.
/// </summary>
public class Soma
{
    /// <summary>
    /// Default constructor for Soma.
    /// </summary>
    public Soma() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="Soma"/> class using a position vector (`p`) and a radius (`radius`).
    /// </summary>
    /// <param name="p">The three-dimensional position of the soma.</param>
    /// <param name="radius">The radius of the soma.</param>
    public Soma(Float3 p, float radius) {
        // Position and Radius keep their public setters. A caller can move or resize a soma after
        // constructing it.
        Position = p;
        Radius = radius;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Soma"/> class using x-coordinate (`x`), y-coordinate (`y`) and radius (`radius`). Z-coordinate is set to 0.
    /// </summary>
    /// <param name="x">The x-coordinate of the soma.</param>
    /// <param name="y">The y-coordinate of the soma.</param>
    /// <param name="radius">The radius of the soma.</param>
    public Soma(float x, float y, float radius) {
        // This overload always places the soma on the z = 0 plane. For example, Soma(3, 4, 2)
        // gives position (3, 4, 0) with radius 2.
        Position = new Float3(x, y, 0);
        Radius = radius;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Soma"/> class using x-, y-, z-coordinates (`x`, `y`, `z`) and radius (`radius`).
    /// </summary>
    /// <param name="x">The x-coordinate of the soma.</param>
    /// <param name="y">The y-coordinate of the soma.</param>
    /// <param name="z">The z-coordinate of the soma.</param>
    /// <param name="radius">The radius of the soma.</param>
    public Soma(float x, float y, float z, float radius) {
        // Radius is stored as given, with no check, so a zero or negative radius is accepted here.
        Position = new Float3(x, y, z);
        Radius = radius;
    }

    /// <summary>
    /// Gets or sets the position of the soma.
    /// </summary>
    public Float3 Position { get; set; }

    /// <summary>
    /// Gets or sets the radius of the soma.
    /// </summary>
    public float Radius { get; set; }
}
