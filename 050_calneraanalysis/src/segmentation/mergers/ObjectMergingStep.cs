/*
 * Two merging stages, BlockWise at 0 and PlaneWise at 1; an unassigned field of this type holds
 * BlockWise.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Microsoft.Extensions.Logging;
using calnera.analysis.core;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.ImageAbstraction;
using calnera.analysis.imageProcessing.filters;

namespace calnera.analysis.segmentation.mergers
{
    public enum ObjectMergingStep { BlockWise,PlaneWise }
    
}
