/*
 * Status values for the scope fusion dialog: NoError or TooLarge.
 */
namespace calnera.browser.scopefusion
{
    enum ScopeFusionDialogStatus
    {
        NoError,
        TooLarge,
    }
}
