/*
 * Immersion flags, one bit per medium, with Unknown meaning none set.
 */
namespace Zenlelio.Micro
{
	[global::System.Flags]
	public enum ObjectiveImmersionTypes
	{
		Unknown = 0,
		Air = 1,
		Water = 2,
		Oil = 4,
		Glycerine = 8,
		Silicone = 0x10,
		HIOil = 0x20,
		Polyol = 0x40
	}
}
