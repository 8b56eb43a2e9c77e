/*
 * View model for one row of a legal permission request. A row holds a permission kind, its text
 * and optional extra text, the checked, enabled and mandatory flags, and a command that opens the
 * related terms. The command's answer feeds back into the checkbox.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    using System;
    using System.Threading.Tasks;

    using Shared;
    using Shared.Injection;
    using Zenlelio.PA.App.UI.ViewModels.Utility;

    using Toolkit.Common.Utility;

    using Zenlelio.PA.Shared.Resources;

    using Utility;

    using IAsyncCommand = Toolkit.Common.Utility.IAsyncCommand<object>;

    public class LegalPermissionRequestStateItem : ViewModelBase
    {
        private bool _isMandatory;

        private string _text;

        private bool _isChecked;

        private IAsyncCommand _tocCommand;

        private string _additionalText;

        public LegalPermissionKind LegalPermissionKind { get; }

        /// <summary>
        /// Rows start enabled, while the other flags start false.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// tocAction is required and checked for null, but text is stored as given without any
        /// check.
        /// </summary>
        public LegalPermissionRequestStateItem(LegalPermissionKind legalPermissionKind, [NotNull] string text, Func<object, Task<bool?>> tocAction)
        {
            if (tocAction == null)
            {
                throw new ArgumentNullException(nameof(tocAction));
            }

            LegalPermissionKind = legalPermissionKind;
            // Runs tocAction with the command parameter. A true or false result sets IsChecked,
            // while a null result leaves the box as it was.
            this._tocCommand = new TaskCommand(async (o) =>
            {
                var result = await tocAction(o);
                if (result != null)
                {
                    IsChecked = result.Value;
                }
            });
            _text = text;
        }

        public bool IsMandatory
        {
            get { return _isMandatory; }
            set { SetValue(ref _isMandatory, value); }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                SetValue(ref _isEnabled, value);
            }
        }

        public string Text
        {
            get { return _text; }
            set { SetValue(ref _text, value); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetValue(ref _isChecked, value); }
        }

        public IAsyncCommand TocCommand
        {
            get { return _tocCommand; }
            set { SetValue(ref _tocCommand, value); }
        }

        public string AdditionalText
        {
            get { return _additionalText; }
            set { SetValue(ref _additionalText, value); }
        }
    }
}
