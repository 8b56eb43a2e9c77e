namespace calnera.eveviewer.Services
{
    /// <summary>
    /// Light response of a surface kind (volume or geometry) as the scene's light settings take it.
    /// Compared by value, so a setter only acts when one of the strengths changes.
    /// </summary>
    public readonly record struct Material(float Diffuse, float Specular, float Ambient, float Shininess)
    {
        /// <summary>
        /// The lighting defaults a bookmark starts from: full diffuse, a quarter of specular,
        /// ambient and shininess.
        /// </summary>
        public static Material Default { get; } = new Material(1.0f, 0.25f, 0.25f, 0.25f);
    }
}
