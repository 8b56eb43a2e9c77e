/*
 * Integer identifiers for two-input evaluation filters; the only entry has code 2001.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;


namespace calnera.processing.itk
{
    internal enum ItkBinaryImageEvaluationFilterIds : int
    {
        ChannelMathEvaluator=2001
    }
}
