/*
 * Moves a set of sections from one track to another while keeping connections consistent. The
 * constructor records which connections touch the moved sections. Execute removes them from the
 * source track, transfers the sections, then recreates on the target, under the new ids, the
 * connections that ran between two moved sections. GetMovedSections later renumbers caller-held
 * sections to those new ids.
 */
using calnera.objectstore;
using calnera.trackeditor;
using calnera.trackeditor.commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace calnera.objecttrackeditor.commands;

[DebuggerDisplay("MoveSection(From={m_sourceTrack},To={m_targetTrack})")]
public class MoveSectionsCommand : AbstractTrackEditorCommand, IMoveSectionsCommand
{
    private long m_sourceTrack;
    private int[] m_sourceSections;
    private long m_targetTrack;
    private int[] m_targetSections;

    private List<ConnectionEntry> m_removeConnections = new List<ConnectionEntry>();
    private List<ConnectionEntry> m_transferConnectionsSource = new List<ConnectionEntry>();
    private List<ConnectionEntry> m_transferConnectionsTarget = new List<ConnectionEntry>();

    public MoveSectionsCommand(ObjectStoreCommandContext context, Track oldTrack, IList<Section> sections, Track newTrack) : base(context)
    {
        m_sourceTrack = oldTrack.Id;
        m_sourceSections = CommandHelper.GetIds(sections);
        m_targetTrack = newTrack.Id;
        // Entries start at -1 and are read after TransferSections as the target id for the source
        // id at the same index.
        m_targetSections = new int[m_sourceSections.Length];
        for (int i = 0; i < m_targetSections.Length; i++)
            m_targetSections[i] = -1;

        // Every branch of a moved section is removed from the source. Incoming merges are removed
        // only from sections that stay, since a merge from a moved section is already covered by
        // that section's own branch loop.
        foreach (Section section in sections)
        {
            // remove all sections that (should) connect to the transferred sections (but not if they are a connection from
            // the transferred section to another transferred section)
            foreach (Section branchSection in section.Branches)
            {
                m_removeConnections.Add(new ConnectionEntry(section, branchSection));
                if (sections.Contains(branchSection)) 
                    m_transferConnectionsSource.Add(new ConnectionEntry(section, branchSection));
            }

            foreach (Section mergeSection in section.Merges)
            {
                if (!sections.Contains(mergeSection))
                    m_removeConnections.Add(new ConnectionEntry(mergeSection, section));
            }
        }
    }

    protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
    {
        CommandHelper.UpdateConnections(store, commands, m_sourceTrack, null, m_removeConnections);
        CommandHelper.TransferSections(store, commands, m_sourceTrack, m_targetTrack, m_sourceSections, m_targetSections);

        // Copy the internal connections of transferred sections to the target track
        m_transferConnectionsTarget = m_transferConnectionsSource.Select(sourceEntry => new ConnectionEntry()
        {
            first = m_targetSections[Array.IndexOf(m_sourceSections, sourceEntry.first)],
            second = m_targetSections[Array.IndexOf(m_sourceSections, sourceEntry.second)]
        }).ToList();

        CommandHelper.UpdateConnections(store, commands, m_targetTrack, m_transferConnectionsTarget, null);
        return true;
    }

    /// <summary>
    /// Renames the given sections in place and returns the same list; the ids are meaningful only
    /// after Execute has filled m_targetSections.
    /// </summary>
    public IList<Section> GetMovedSections(IList<Section> sectionsToMove)
    {
        // we do not create new sections, simply transfer the already existing ones. Only the ids change
        foreach (Section section in sectionsToMove)
            section.Id = ToTargetId(section.Id);
        return sectionsToMove;
    }

    private int ToTargetId(long sourceSectionId)
    {
        // An id that is not among the moved sections makes IndexOf return -1, which throws
        // IndexOutOfRangeException.
        return m_targetSections[Array.IndexOf(m_sourceSections, (int)sourceSectionId)];
    }
}
