namespace calnera.eveviewer.geometry.Objects.Storage
{
	/// <summary>
	/// Chooses between the defined colour and a fixed bright colour for bounding boxes.
	/// </summary>
	public enum BoundingBoxColor
	{
		AsDefined = 0,
		FixedBright = 1,
	}
}
