namespace calnera.visionui
{
    public partial struct ObjectViewSettings
    {
        /// <summary>How far objects let the volume shine through them in 3D views (0: opaque, 1: fully).</summary>
        public float ObjectShinethrough4d { get; set; }
    }
}
