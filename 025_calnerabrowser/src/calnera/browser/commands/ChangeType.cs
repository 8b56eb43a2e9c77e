using System;

namespace calnera.browser.commands
{
    /// <summary>
    /// What an undoable command changes in its document. Callers name the same change in several
    /// ways, so each change carries its other names as aliases.
    /// </summary>
    [Flags]
    public enum ChangeType
    {
        None = 0,
        NoChange = None, Undefined = None, UNKNOWN = None, X = None,

        /// <summary>Metadata entries of the document.</summary>
        Metadata = 1,
        METADATA = Metadata, AddMetadata = Metadata, removed = Metadata,

        /// <summary>The object database of the document.</summary>
        DatabaseChanged = 2,
        ObjectsAdded = DatabaseChanged,

        /// <summary>Image data: voxel values, added or replaced images.</summary>
        Data = 4,
        Images = Data, UpdateImage = Data, EditVoxelValuesGlobal = Data, AddImageGlobal = Data,

        /// <summary>The command changes the document so that undo must keep the order of the history.</summary>
        Modifying = 8,

        /// <summary>An analysis workflow (pipeline) step.</summary>
        Workflow = 16,

        /// <summary>Opening a document or pipeline.</summary>
        Open = 32,

        /// <summary>A change the document's listeners handle themselves.</summary>
        SpecialChanged = 64,

        /// <summary>The change cannot be undone.</summary>
        NON_UNDOABLE = 128,

        /// <summary>Several kinds of change at once.</summary>
        CT_COMPLEX = 256,
    }
}
