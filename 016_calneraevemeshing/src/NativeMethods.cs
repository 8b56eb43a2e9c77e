namespace calnera.eve.meshing
{
    /// <summary>
    /// The native (ISPC) kernels of the mesher. The ISPC build of the dual contouring cell pass is
    /// not part of this tree; its entry point fills the same cell data as DualContouring.Contour.
    /// </summary>
    internal static class NativeMethods
    {
        public static void DualContouring(ScalarField scalarField, meshing.DualContouring.Data data)
        {
            var cells = meshing.DualContouring.Contour(scalarField);
            System.Array.Copy(cells.MCCases, data.MCCases, cells.MCCases.Length);
            System.Array.Copy(cells.CellMappings, data.CellMappings, cells.CellMappings.Length);
            System.Array.Copy(cells.QEF, data.QEF, cells.ActiveCellCount);
            System.Array.Copy(cells.Mass, data.Mass, cells.ActiveCellCount);
            System.Array.Copy(cells.Normal, data.Normal, cells.ActiveCellCount);
            data.ActiveCellCount = cells.ActiveCellCount;
        }
    }
}
