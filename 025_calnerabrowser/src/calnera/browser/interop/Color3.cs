namespace calnera.browser.interop
{
    /// <summary>
    /// RGB colour with components in 0..1, passed between the host and 3D viewers.
    /// </summary>
    public struct Color3
    {
        public float R;
        public float G;
        public float B;

        public Color3(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }
    }
}
