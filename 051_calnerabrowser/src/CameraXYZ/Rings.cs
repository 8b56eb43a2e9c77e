namespace calnera.browser.CameraXYZ
{
    /// <summary>The ring of the spherical slider that turns about the X axis.</summary>
    class RingX : Circle
    {
        public RingX()
        {
            Axis = AxisType.X;
        }
    }

    /// <summary>The ring of the spherical slider that turns about the Y axis.</summary>
    class RingY : Circle
    {
        public RingY()
        {
            Axis = AxisType.Y;
        }
    }

    /// <summary>The ring of the spherical slider that turns about the Z axis.</summary>
    class RingZ : Circle
    {
        public RingZ()
        {
            Axis = AxisType.Z;
        }
    }
}
