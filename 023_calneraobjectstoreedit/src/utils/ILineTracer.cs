/*
 * Declares a disposable contract for tracing a path between two 3D points, with a progress event,
 * a running flag and a way to stop a calculation.
 */
using System;
using System.Collections.Generic;

using SharpDX;

namespace calnera.objectstore.edit.utils
{
    public interface ILineTracer : IDisposable
    {
        event EventHandler CalculationStepFinished;

        bool CalculationRunning { get; }
        IDataManager DataManager { get; }

        bool IsPointInAvailableArea(Vector3 point);
        /// <summary>
        /// Success comes back through pathFound, not the returned points.
        /// </summary>
        IEnumerable<Vector4> Detect(Vector3 start, Vector3 end, out bool pathFound,
                                            bool detectStart = false, bool detectEnd = true, bool useTimeOut = false, ImageAbstraction.IProgressMonitor monitor = null);
        void StopCalculation();
    }
}
