namespace calnera.objectstore.featureprovider
{
	public partial class Oriented2DBoundingBoxFeatureDescriptor
	{
		/// <summary>The parts every object needs: its bounds (and scope), the whole box of objects without a shape.</summary>
		internal const ObjectParts ParameterIndependantDataParts = ObjectParts.Primary;

		/// <summary>The parts the box of a shaped object is taken from: segment masks and 3D lines, the layout of a trace.</summary>
		internal const ObjectParts ParameterDependantDataParts = ObjectParts.Geometry | ObjectParts.TraceLayout;
	}
}
