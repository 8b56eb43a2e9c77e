/*
 * Carries one feature value measured by a named tool, linked to a graphic element by its id, with
 * an optional digit count and tolerance verdict; the constructor only copies its arguments into
 * settable properties.
 */
namespace Zenlelio.Micro.Graphics
{
	public class GraphicElementFeatureResultWithTolerance
	{
		public GraphicElementFeatureResultWithTolerance(string toolName, string featureName, string featureLocalizedName,
			double value, string unit, int graphicElementId, int? numberOfDigits, bool? isInTolerance)
		{
			ToolName = toolName;
			FeatureName = featureName;
			FeatureLocalizedName = featureLocalizedName;
			Value = value;
			Unit = unit;
			GraphicElementId = graphicElementId;
			NumberOfDigits = numberOfDigits;
			IsInTolerance = isInTolerance;
		}

		public string ToolName { get; set; }
		public string FeatureName { get; set; }
		public string FeatureLocalizedName { get; set; }
		public double Value { get; set; }
		public string Unit { get; set; }
		public int? NumberOfDigits { get; set; }
		public int GraphicElementId { get; set; }
		/// <summary>
		/// Null leaves the verdict unset, a third state apart from true and false.
		/// </summary>
		public bool? IsInTolerance { get; set; }
	}
}
