/*
 * Computes a fiber length and width for segment objects from two other features, one supplying an
 * area and one a perimeter, chosen by a parameter. The descriptor reports those features as
 * dependencies. On CreateInstance, it looks both up in FeatureRegistry, checks the chosen value
 * indexes, builds their instances for the same object and reads one value from each.
 * CalculateFiberSize treats the shape as a rectangle with that area and perimeter, solves for the
 * long side and divides the area by it for the width.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.data;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.units.arithmetic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Length = calnera.units.Length;

namespace calnera.objectstore.featureprovider
{
    public class FiberLengthProjectionZFeatureDescriptor : FeatureDescriptor<FiberLengthProjectionZFeature>, ICustomFeatureDescriptor<FiberLengthProjectionZFeature>, IDependentFeatureDescriptor<FiberLengthProjectionZFeature>
    { 
        /// <summary>
        /// Only the three-argument constructor sets this. Every member that reads it needs it
        /// non-null.
        /// </summary>
        private FiberLengthProjectionZParameter m_parameter;

        public FiberLengthProjectionZFeatureDescriptor(string id, string name)
            : base(id, name)
        {
        }

        public FiberLengthProjectionZFeatureDescriptor(string featureId, string name, FiberLengthProjectionZParameter parameter)
            : this(featureId, name)
        {
            m_parameter = parameter;
        }

        #region IFeatureDescriptor

        public override string Group => "Segments";

        public string FactoryID => FiberLengthProjectionZFeatureDescriptorFactory.ID;

        #endregion

        #region ICustomFeatureDescriptor

        public bool CanRename => m_parameter.CanRename;

        CustomFeatureParameter ICustomFeatureDescriptor<FiberLengthProjectionZFeature>.Parameter => m_parameter;

        /// <summary>
        /// When area and perimeter come from the same feature, its ID is listed twice.
        /// </summary>
        string[] IDependentFeatureDescriptor<FiberLengthProjectionZFeature>.Dependencies => new string[] { m_parameter.FeatureArea, m_parameter.FeaturePerimeter };

        /// <summary>
        /// Pairs each dependency descriptor with the member name for the chosen value index. An ID
        /// not found in the registry is skipped, not yielded.
        /// </summary>
        IEnumerable<(IFeatureDescriptor<IFeature>, string)> IDependentFeatureDescriptor<FiberLengthProjectionZFeature>.MemberDependencies
        {
            get
            {
                var featureArea = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeatureArea);

                if (featureArea != null)
                    yield return (featureArea, featureArea.GetMemberName(m_parameter.ValueArea));

                var featurePerimeter = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeaturePerimeter);

                if (featurePerimeter != null)
                    yield return (featurePerimeter, featurePerimeter.GetMemberName(m_parameter.ValuePerimeter));
            }
        }

        bool IDependentFeatureDescriptor<FiberLengthProjectionZFeature>.DependsOn(string featureId)
        {
            return m_parameter.FeatureArea == featureId || m_parameter.FeaturePerimeter == featureId;
        }

        FiberLengthProjectionZFeature IFeatureDescriptor<FiberLengthProjectionZFeature>.CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            return CreateInstance(context, objectId, token);
        }

        #endregion

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Mesh | ObjectParts.Voxel;
        }

        public void Rename(string name)
        {
            Name = name;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            return (ObjectType)objectTypeID switch
            {
                ObjectType.Segment => true,
                _ => false
            };
        }

        public override FiberLengthProjectionZFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var fArea = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeatureArea);
            // Returns null when the area feature is not registered or ValueArea is outside
            // 0..ValueCount-1, e.g. index 3 on a feature with 3 values.
            if (fArea is null || m_parameter.ValueArea < 0 || m_parameter.ValueArea >= fArea.ValueCount)
                return null;

            var fPerimeter = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeaturePerimeter);
            if (fPerimeter is null || m_parameter.ValuePerimeter < 0 || m_parameter.ValuePerimeter >= fPerimeter.ValueCount)
                return null;

            var featureArea = fArea.CreateInstance(context, objectId, token);

            if (token.IsCancellationRequested || featureArea is null)
                return null;

            // When both parameters name the same descriptor, the area instance is reused, so that
            // feature is computed once per object.
            var featurePerimiter = fArea == fPerimeter ? featureArea : fPerimeter.CreateInstance(context, objectId, token);

            if (token.IsCancellationRequested || featurePerimiter is null)
                return null;

            //Values in SquareMicroMeter, and MicroMeter respectively 
            var fiberArea = featureArea.GetDoubleValue(m_parameter.ValueArea) * 1e12;
            // The scaling takes dependency values as square meters and meters, e.g. 1.2e-11
            // becomes 12.
            var fiberPerimeter = featurePerimiter.GetDoubleValue(m_parameter.ValuePerimeter) * 1e6;

            CalculateFiberSize(fiberArea
                , fiberPerimeter
                , out double fiberLength
                , out double fiberWidth);

            return new FiberLengthProjectionZFeature()
            {
                FiberLength = Length.Micrometers(fiberLength).Value,
                FiberWidth = Length.Micrometers(fiberWidth).Value
            };
        }

        /// <summary>
        /// Models the fiber as a rectangle with 2(L+W) = P and L·W = A, so L is the larger root of
        /// x² - (P/2)x + A = 0, that is 0.25(P + sqrt(P² - 16A)). Example: A = 12, P = 14 gives
        /// discriminant 4, length 4 and width 3.
        /// </summary>
        internal static void CalculateFiberSize(double area, double perimeter, out double length, out double width)
        {
            //https://en.wikipedia.org/wiki/Discriminant
            double discriminant = perimeter * perimeter - 16 * area;
            // A negative discriminant means no rectangle has that area and perimeter. Length falls
            // back to P/4, the side of a square with that perimeter, e.g. A = 10, P = 12 gives
            // length 3 and width 10/3.
            if (discriminant < 0)
                length = 0.25 * perimeter;
            else
                length = 0.25 * (perimeter + Math.Sqrt(discriminant));

            width = area / length;
        }
    }
}
