/*
 * Four preset views numbered 0 to 3; Home, being 0, is the default value.
 */
namespace calnera.eveviewer.actions
{
	public enum DefaultView
	{
		Home = 0,
		Top = 1,
		Left = 2,
		Front = 3,
	}
}
