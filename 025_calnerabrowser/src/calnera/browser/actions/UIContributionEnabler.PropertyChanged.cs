using System.ComponentModel;

namespace calnera.browser
{
    public delegate void UIContributionPropertyChangedEventHandler(object sender, UIContributionPropertyChangedEventArgs e);

    /// <summary>A state of an action's enabler changed ("Enabled", "Active").</summary>
    public class UIContributionPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public UIContributionPropertyChangedEventArgs(string propertyName)
            : base(propertyName)
        {
        }
    }

    public abstract partial class UIContributionEnabler
    {
        /// <summary>Raised by enablers whose state changes on their own, so tools and buttons can follow.</summary>
        public event UIContributionPropertyChangedEventHandler PropertyChanged;

        protected void firePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new UIContributionPropertyChangedEventArgs(propertyName));
        }
    }
}
