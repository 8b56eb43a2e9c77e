namespace calnera.browser.interop
{
    /// <summary>
    /// Camera state of a 3D viewer as the host and remote clients read and set it.
    /// </summary>
    public class CameraProperties
    {
        public Vector3 Position { get; set; }
        public Vector3 LookAt { get; set; }
        public Vector3 Front { get; set; }
        public Vector3 Up { get; set; }
        public Vector3 Right { get; set; }
        public Vector3 ModelCenter { get; set; }
        public Matrix ModelTransform { get; set; }
        public float FOV { get; set; }
    }
}
