/*
 * Registers a CircleGraphics subclass in the Overlay group with an icon resource and two feature
 * groups, and sets its CreationMode to Creation.InOut when constructed.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics;

[GraphicElement(nameof(InOutCircleGraphics), "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayInOutCircle",
	FeatureGroup.Region2d, FeatureGroup.Image)]
public class InOutCircleGraphics : CircleGraphics
{
	[LocalizationKeyConstant(GroupKey = "GraphicElement")]
	private const string TheCategory = nameof(InOutCircleGraphics);

	public InOutCircleGraphics() : base(nameof(InOutCircleGraphics))
	{
		CreationMode = Creation.InOut;
	}
}
