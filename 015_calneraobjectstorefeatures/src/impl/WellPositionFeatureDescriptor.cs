/*
 * Describes the well feature in the Attributes group. It builds the feature by walking from the
 * object to its document scope, then to the scope's container well plate, then to the first well
 * whose ImageId equals the scope's Id.
 */
using calnera.ImageAbstraction;

namespace calnera.objectstore.features.impl;

public class WellPositionFeatureDescriptor : FeatureDescriptor<WellPositionFeature>
{
	public new const string ID = "calnera.analysis.features.well";

	public WellPositionFeatureDescriptor() : base(ID, "Well")
	{
		Group = "Attributes";
	}

	public override WellPositionFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
	{
		// If any lookup in the chain fails, the method returns null instead of a feature.
		if(context.GetObject(objectId) is not { } o)
			return null;
		if(context.GetDocumentScope(o) is not { } i)
			return null;
		if(i.Container.WellPlate is not { } wp)
			return null;
		if(wp.Wells.FirstOrDefault(x => x.ImageId == i.Id) is not { } wi)
			return null;

		return new()
		{
			FieldName = wi.Position.FieldName,
			WellName = wi.Position.WellName,
			PlateId = wi.PlateId
		};
	}

	public override ObjectParts GetRequiredParts()
		=> ObjectParts.Features;
}
