using calnera.analysis.core;
// using calnera.analysis.core.Validation; (not in this code base; nothing of it is used here)
using calnera.analysis.ui;
using calnera.analysisui.controls;
using calnera.browser;
// using calnera.browser.backgrounditem; (not in this code base; nothing of it is used here)
// using calnera.common.objectstore; (not in this code base; nothing of it is used here)
using calnera.objectstore;
// using calnera.objectstore.samples; (not in this code base; nothing of it is used here)
// using calnera.objectstore.view.tagspec; (not in this code base; nothing of it is used here)
// using calnera.shared.logging; (not in this code base; nothing of it is used here)
// using Ookii.Dialogs.Wpf; (not in this code base; nothing of it is used here)
using System;
using System.Windows;
using System.Windows.Controls;
// using static Vision.Wpf.Controls.WpfHelpers; (not in this code base; nothing of it is used here)

namespace calnera.analysisui.settings
{
    public enum InputItemControlType
    {
        InputItemControl,
        InputTagItemControl,
    }

    /// <summary>
    /// Inherits IDisposable, so any holder of the interface can dispose the control without a cast.
    /// </summary>
    public interface IInputItemControl : IDisposable
    {
        InputItemModel Model { get; }
        event EventHandler RemoveClicked;
    }

    public enum RemovableState
    {
        /// <summary>
        /// None is zero, the default. It is distinct from both Removable and Fixed.
        /// </summary>
        None,
        Removable,
        Fixed, // Cannot be removed
    }

    public enum OptionalState
    {
        /// <summary>
        /// None is zero, the default. It is distinct from both Optional and Fixed.
        /// </summary>
        None,
        Optional, // No need to select an item
        Fixed,    // Need to select an item
    }
}
