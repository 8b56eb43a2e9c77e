using System.Collections.Generic;
using calnera.trackeditor;

namespace calnera.trackeditor.commands
{
    /// <summary>
    /// interface for command patter
    /// </summary>
    public interface ITrackEditorCommand
    {
        /// <summary>
        /// command execution
        /// </summary>
        bool Execute();
    }

    /// <summary>
    /// Command that splits a section, exposing the section created after the split point.
    /// </summary>
    public interface ISplitSectionCommand : ITrackEditorCommand
    {
        Section TailSection { get; }
    }

    /// <summary>
    /// Command that creates a track, exposing it after Execute.
    /// </summary>
    public interface ICreateTrackCommand : ITrackEditorCommand
    {
        Track CreatedTrack { get; }
    }

    public interface IMoveSectionsCommand : ITrackEditorCommand
    {
        /// <summary>
        /// Returns the sections as they are after the move, for the given input sections.
        /// </summary>
        IList<Section> GetMovedSections(IList<Section> sectionsToMove);
    }

    /// <summary>
    /// Command that tags a track as edited by hand.
    /// </summary>
    public interface IMarkTrackAsEditedCommand : ITrackEditorCommand
    {
    }

    public interface ICreateSectionCommand : ITrackEditorCommand
    {
        /// <summary>
        /// Section created by Execute.
        /// </summary>
        Section Section { get; }
    }
}
