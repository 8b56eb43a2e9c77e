/*
 * Pairs a channel identifier with an IsLatest flag as two plain settable properties with no logic.
 */
using System.Windows;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui.settings
{
    internal class ChannelItemInfo
    {
        public ChannelIdentifier Channel
        {
            get;
            set;
        }

        public bool IsLatest
        {
            get;
            set;
        }
    }
}
