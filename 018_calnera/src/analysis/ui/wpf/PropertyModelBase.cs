/*
 * Common base for the editable property models. It holds identity and display state (Id, Name,
 * Description, enablement, activation, visibility, advanced flag, tools) and leaves ValueAsString,
 * the value's text form, to each subclass. Every setter here goes through SetProperty. Errors that
 * subclasses record through the DataErrorInfoModel base surface in Description. OnHasErrorsChanged
 * keeps Description's notification in step with that error state.
 */
using System.Linq;
using calnera.analysis.ui.wpf.tools;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.wpf
{
    public abstract class PropertyModelBase : DataErrorInfoModel, IAdvancedModel
    {
        private bool m_isEnabled = true;
        private string m_name = string.Empty;
        private bool m_isActive = true;
        private bool m_isVisible = true;
        private bool m_canBeDeactivated = false;
        private bool m_isAdvanced = false;
        private string m_description = string.Empty;
        private IToolModel[]? m_tools = null;

        /// <summary>
        /// Required and init-only, so every instance must be given an Id in its initializer, and it
        /// stays fixed after that.
        /// </summary>
        public required string Id { get; init; }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                SetProperty(ref m_isEnabled, value);
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                SetProperty(ref m_name, value);
            }
        }

        public bool CanBeDeactivated
        {
            get
            {
                return m_canBeDeactivated;
            }
            set
            {
                SetProperty(ref m_canBeDeactivated, value);
            }
        }

        public bool IsActive
        {
            get
            {
                return m_isActive;
            }
            set
            {
                SetProperty(ref m_isActive, value);
            }
        }

        public bool IsAdvanced
        {
            get
            {
                return m_isAdvanced;
            }
            set
            {
                SetProperty(ref m_isAdvanced, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                SetProperty(ref m_isVisible, value);
            }
        }

        public abstract string ValueAsString { get; set; }

        public string Description
        {
            get
            {
                // With errors present, each string error comes first on its own line, followed by
                // the plain description: errors A and B with description D give A, B and D on
                // three lines. Error objects that are not strings are skipped.
                if (!HasErrors)
                {
                    return m_description;
                }
                else
                {
                    return string.Join('\n', GetAllErrors().OfType<string>()) + '\n' + m_description;
                }
            }
            set
            {
                SetProperty(ref m_description, value);
            }
        }

        public IToolModel[]? Tools
        {
            get
            {
                return m_tools;
            }
            set
            {
                SetProperty(ref m_tools, value);
            }
        }

        protected override void OnHasErrorsChanged()
        {
            base.OnHasErrorsChanged();
            // Description's text depends on the error state, so bindings to it are refreshed
            // whenever HasErrors changes.
            OnPropertyChanged(nameof(Description));
        }
    }
}
