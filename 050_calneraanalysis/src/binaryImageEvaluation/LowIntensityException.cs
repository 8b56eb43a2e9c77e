/*
 * Thrown by BinaryImageEvaluator when a frame's evaluated volume falls short;
 * BinaryImageEvaluatorUtil catches it and lowers the intensity mode.
 */
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.strategies;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using System;

namespace calnera.analysis.binaryImageEvaluation
{
    public class LowIntensityException : Exception
    {
        #region Constructor

        public LowIntensityException() : base()
        {
        }

        #endregion
    }
}
