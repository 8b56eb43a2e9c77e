/*
 * Internal enumeration of two port kinds, Normal and Invert.
 */
using System.Windows;
using System.Windows.Controls;

namespace calnera.analysisui.controls
{
    internal enum PortType
    {
        Normal,
        Invert,
    }
}
