/*
 * Chains several object filters so that each one receives the objects kept by the one before,
 * while the objects rejected along the way are gathered into one preview list. Progress is split
 * among the children by their own work amounts, and the first failed or canceled child stops the
 * chain.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;

using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.segmentation.filters
{
    public class CompoundObjectFilter : ObjectFilter
    {
        public ObjectFilter[] Filters { get; private set; }

        /// <summary>
        /// Construction goes through Compositor.CreateComposite, with the private constructor
        /// passed as the factory for the composite.
        /// </summary>
        public static ObjectFilter FromFilters(IEnumerable<ObjectFilter> filters)
        {
            return Compositor.CreateComposite(filters, f => new CompoundObjectFilter(f));
        }

        private CompoundObjectFilter(ObjectFilter[] filters)
        {
            Filters = filters;
        }

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            return Filters.Sum(filter => filter.RequiredWorkAmount(extent, step));
        }

        public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, List<RegionMask3D> input, out List<RegionMask3D> output, out List<RegionMask3D> filteredOutput, IProgressMonitor monitor)
        {
            monitor.BeginTask(RequiredWorkAmount(workingExtent, 0));

            output = input;
            filteredOutput = [];
            var result = OperationResult.Ok();
            foreach (var filter in Filters)
            {
                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                var filterWorkAmount = filter.RequiredWorkAmount(workingExtent, 0);
                // Results are combined with +=; on failure, output holds whatever the failing
                // child returned.
                result += filter.Process(request, workingExtent, frame, input, out output, out var out2, new SubProgressMonitor(monitor, filterWorkAmount));
                if (!result.IsOk)
                {
                    return result;
                }
                input = output;
                if (request.CalculatePreview)
                    filteredOutput.AddRange(out2);
            }
            return result;
        }
    }
}
