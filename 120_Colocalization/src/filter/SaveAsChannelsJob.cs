/*
 * Writes the colocalization result into new channels appended to the source scope, rather than
 * into a new scope. initTargetScope inserts one channel for a mask or two otherwise, starting at
 * the current channel count. When it inserts two channels, it copies the color settings of the X
 * and Y source channels onto them. Failure to insert the channels throws.
 */
using System;

using calnera;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.image;
using calnera.browser.commands;
// using calnera.browser.exception; // a namespace this code base lacks; nothing of it is used

using Colocalization.data;

namespace Colocalization.filter
{
    internal class SaveAsChannelsJob : SaveAsScopeJob
    {
        public SaveAsChannelsJob(SourceRegion region, ColocSelection selection) : base(region, selection)
        {
        }

        protected override void initTargetScope()
        {
            m_targetDocument = m_sourceRegion.Document;
            m_targetScope = m_sourceRegion.Scope;
            // New channels go after the existing ones: a scope with 3 channels gets channels 3 and
            // 4.
            m_targetChannel1 = m_targetScope.Bounds.SizeC;
            m_targetChannel2 = m_targetChannel1 + 1;

            int numChannels = ChannelMode == ExportChannelModes.Mask ? 1 : 2;

            if (!Browser.ExecuteCommand(new InsertChannelsCommand(m_targetDocument, m_targetScope, m_targetChannel1, numChannels)))
                throw new Exception("Unable to create colocalization channel(s)");

            if (ChannelMode != ExportChannelModes.Mask)
            {
                m_targetScope.SetChannelSettings(m_targetChannel1, m_sourceRegion.Scope.GetChannelSettings(m_sourceRegion.ChannelX));
                m_targetScope.SetChannelSettings(m_targetChannel2, m_sourceRegion.Scope.GetChannelSettings(m_sourceRegion.ChannelY));

                m_targetDocument.fireColorSettingsChanged(m_targetScope, ColorSettingsEventArgs.ALL_CHANNELS, ColorSettingsEventArgs.ChangedSettings.ALL, true);
            }
        }
    }
}
