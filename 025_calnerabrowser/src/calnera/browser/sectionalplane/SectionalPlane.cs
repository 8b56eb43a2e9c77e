namespace calnera.browser.sectionalplane
{
    /// <summary>
    /// A named sectional plane through an image set at one time point: a point on the plane and
    /// its normal vector, in pixel coordinates.
    /// </summary>
    public class SectionalPlane
    {
        public string Name { get; set; }

        public string ScopeId { get; set; }

        public int Frame { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double vX { get; set; }

        public double vY { get; set; }

        public double vZ { get; set; }
    }
}
