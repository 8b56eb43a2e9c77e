/*
 * Distinguishes whether a reported problem is an error or only a warning.
 */
namespace calnera.ImageAbstraction
{
	public enum ErrorDescriptionType
	{
		Error,
		Warning
	}
}
