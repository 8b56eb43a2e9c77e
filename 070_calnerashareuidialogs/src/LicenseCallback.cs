/*
 * Connects the licensing engine's ILicenseCallback to WPF dialogs. SelectLicense either takes the
 * license id from a "--license:" command-line argument or shows the selection dialog on the UI
 * thread when the model needs user input. Afterwards it throws if no license id is set. OnRetry
 * shows an error dialog on the UI thread and returns its result. Both dialogs are parented to the
 * WinForms form returned by the supplied callback.
 */
using calnera.browser.runtime;
using imagecore.license;
using System.Windows;
using System.Windows.Interop;

using Form = System.Windows.Forms.Form;

namespace calnera.shareui.dialogs
{
    public class LicenseCallback : ILicenseCallback
    {
        /// <summary>
        /// Called every time a dialog is shown; a null result leaves the dialog without an owner.
        /// </summary>
        private readonly Func<Form> m_getParent;
        private readonly bool m_resetOnFail;
        public LicenseCallback(Func<Form> getParentCallback, bool resetOnFail = false)
        {
            m_getParent = getParentCallback;
            m_resetOnFail = resetOnFail;
        }

        public bool UseWelcomeUI { get; set; }

        void ILicenseCallback.OnFail()
        {
            // Reads the last used license and stores it again with false as its second argument.
            if (m_resetOnFail)
            {
                LicenseSelectionModelFactory.GetLastUsedLicenseInfo(out _, out _, out var lastLicense);
                LicenseSelectionModelFactory.SetLastUsedLicenseInfo(lastLicense, false);
            }
        }

        bool ILicenseCallback.OnRetry(int status, string message)
        {
            // Invoke runs the dialog on the UI thread and blocks the caller until it closes. It
            // returns true only when the dialog ends with DialogResult true.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                return ShowHaspError(status, message);
            });
        }

        void ILicenseCallback.OnSuccess()
        {
        }

        #region ICalneraLicenseUI Members

        public void SelectLicense(string[] args, int licenseSelectionHelpId)
        {
            // use a commandline argument, e.g. "--license:calnera Browser Free"
            // if the user needs to select
            var licenseId = args.FirstOrDefault(x => x.StartsWith("--license:"));
            if (licenseId != null)
            {
                LicenseHelper.UseLicenseId(licenseId.Substring("--license:".Length));
                return;
            }

            var model = new LicenseSelectionModel(UseWelcomeUI  ? LicenseSelectionMode.FirstStart : LicenseSelectionMode.NormalStart);
            if (model.IsUserActionRequired())
            {
                // ensure STA-Thread
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The dialog's result is ignored. Success is judged only by the license id
                    // check below.
                    return ShowLicenseSelectionDialog(model, licenseSelectionHelpId);
                });
            }

            // This also throws when no user action was required but no license id ended up set.
            if (LicenseHelper.GetLicenseId() == null)
                throw new LicenseException(-1, "No license selected");
        }

        private bool ShowHaspError(int status, string message)
        {
            var dialog = new LicenseErrorDialog();
            dialog.Model.ErrorMessage = message;

            // GetValueOrDefault maps a null dialog result to false.
            return ShowDialog(dialog).GetValueOrDefault();
        }

        private bool? ShowLicenseSelectionDialog(LicenseSelectionModel model, int helpId)
        {
            var dialog = new LicenseSelectionDialog(helpId);
            dialog.SetModel(model);

            return ShowDialog(dialog);
        }
        bool? ShowDialog(Window dialog)
        {
            var owner = m_getParent();
            if(owner != null) 
            {
                // WindowInteropHelper lets a WinForms handle own this WPF window, keeping the
                // dialog above its parent form.
                var interopHelper = new WindowInteropHelper(dialog);
                interopHelper.Owner = owner.Handle;
            }

            return dialog.ShowDialog();
        }
        #endregion
    }

}
