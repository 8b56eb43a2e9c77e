/*
 * Layer permission flags; ElementsNoAction (0xFE) ORs every ElementsNo bit from 0x2 to 0x80,
 * leaving Visible and NoPersist independent.
 */
namespace Zenlelio.Micro.Graphics
{
	[global::System.Flags]
	public enum GraphicLayerFlags
	{
		Visible = 1,
		ElementsNoCreate = 2,
		ElementsNoMove = 4,
		ElementsNoResize = 8,
		ElementsNoRemove = 0x10,
		ElementsNoSelect = 0x20,
		ElementsNoAttributeChange = 0x40,
		ElementsNoRotate = 0x80,
		ElementsNoAction = 0xFE,
		NoPersist = 0x100
	}
}
