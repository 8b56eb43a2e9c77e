/*
 * Inclusion filling choices; All is fixed at 0, so an unassigned value means All.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.segmentation.operations
{
    [System.Reflection.Obfuscation]
    public enum InclusionFillingMode { All=0, Below }
}
