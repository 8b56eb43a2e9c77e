/*
 * Defines the two styles an item action descriptor can take.
 */
using System;
using System.Windows.Forms;
using ShareUI;
using CppWrapperNS;
using CppWrapperNS.Telemetry;

namespace calnera.browser
{
    public enum ItemActionStyle
    {
        None,
        Action
    }
}
