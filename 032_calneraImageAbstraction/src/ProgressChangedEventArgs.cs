using System;

namespace calnera.ImageAbstraction
{
    /// <summary>Event arguments for a progress changed event.</summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="ProgressChangedEventArgs" /> class with a change value and no property changed.</summary>
        /// <param name="change">
        /// An ORed set of the specific kind of data which has changed.
        /// See: <see cref="ProgressMonitorChanges">ProgressMonitorChanges</see>
        /// </param>
        public ProgressChangedEventArgs(ProgressMonitorChanges change)
        {
            Change = change;
            // No property name, so PropertyName stays null unless the two-argument constructor is
            // used.
            PropertyName = null;
        }

        /// <summary>Initializes a new instance of the <see cref="ProgressChangedEventArgs" /> class.</summary>
        /// <param name="change">
        /// An ORed set of the specific kind of data which has changed.
        /// See: <see cref="ProgressMonitorChanges">ProgressMonitorChanges</see>
        /// </param>
        /// <param name="propertyName">
        /// For the ProgressMonitorChanges.PropertyChanged change, a string indicating the property which changed.
        /// See: <see cref="ProgressMonitorChanges.PropertyChanged">ProgressMonitorChanges.PropertyChanged</see>
        /// </param>
        public ProgressChangedEventArgs(ProgressMonitorChanges change, string propertyName)
        {
            Change = change;
            PropertyName = propertyName;
        }

        /// <summary>Gets an ORed value of all the attributes which have been changed.</summary>
        public ProgressMonitorChanges Change { get; private set; }

        /// <summary>Gets the name of the property which was changed.</summary>
        public string PropertyName { get; private set; }

        /// <summary>Determines whether the specified flag is set.</summary>
        /// <param name="flag">The flag.</param>
        /// <returns>If the specified flag is set</returns>
        public bool IsChangeFlagSet(ProgressMonitorChanges flag)
        {
            // True only when every bit of flag is set in Change. A combined flag needs all its
            // parts. A flag of zero always returns true.
            return (this.Change & flag) == flag;
        }
    }
}
