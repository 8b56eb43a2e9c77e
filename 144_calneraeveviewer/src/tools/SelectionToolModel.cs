/*
 * Holds the selection tool's mode and brush radius, raises PropertyChanged when either actually
 * changes, and writes each assigned value to SelectionModePreferences as the current preference.
 */
using calnera.browser.tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SelectionMode = calnera.browser.tools.SelectionMode;

namespace calnera.eveviewer.tools
{
    internal class SelectionToolModel : INotifyPropertyChanged
    {
        private SelectionMode selectionMode;
        /// <summary>
        /// Starts at 15, inside the allowed range, until a value is assigned.
        /// </summary>
        private int _brushRadius = 15;

        public SelectionMode SelectionMode
        {
            get => selectionMode;
            set
            {
                SetValue(ref selectionMode, value);
                // The preference is written even when the value is unchanged and no event fires.
                SelectionModePreferences.Current.CurrentSelectionMode = value;
            }
        }

        public int BrushRadius
        {
            get => _brushRadius;
            set
            {
                // Out-of-range values are clamped before being stored and saved; e.g. 200 becomes
                // 150 and 1 becomes 3.
                var radius = VerifyRadius(value);
                SetValue(ref _brushRadius, radius);
                SelectionModePreferences.Current.BrushSelectionRadius = radius;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        internal static int VerifyRadius(int radius)
        {
            return Math.Clamp(radius, 3, 150);
        }

        /// <summary>
        /// Equal values return early without an event. CallerMemberName supplies the calling
        /// property's name, which the toolbar handler compares against nameof(SelectionMode).
        /// </summary>
        private void SetValue<T>(ref T target, T value, [CallerMemberName] String? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(target, value))
            {
                return;
            }

            target = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
