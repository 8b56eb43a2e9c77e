/*
 * Gives a dialog outcome; NoError is declared first, so it is the zero default value.
 */
namespace calnera.browser.scopefusion
{
	internal enum ScopeFusionDialogStatus
	{
		NoError,
		TooLarge
	}

}
