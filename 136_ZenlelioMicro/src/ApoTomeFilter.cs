/*
 * ApoTome filter strengths from Off (0) to Strong (3), exposed to scripting.
 */
namespace Zenlelio.Micro
{
	[global::Zenlelio.Micro.Reflection.ScriptingAPIAttribute]
	public enum ApoTomeFilter
	{
		Off = 0,
		Weak = 1,
		Medium = 2,
		Strong = 3
	}
}
