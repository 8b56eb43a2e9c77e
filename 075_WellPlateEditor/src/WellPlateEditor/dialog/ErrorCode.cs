/// @file WellPlateEditor/dialog/ResultHandler.h
/// @brief Contains the enum @ref WellPlateEditor.dialog.ErrorCode.

namespace WellPlateEditor.dialog
{
    /// @brief Error codes.
    public enum ErrorCode
    {
        /// <summary>
        /// Zero means success; the nonzero values name the reason a new well was rejected.
        /// </summary>
        NoError = 0,
        UnableToParse = 1,
        NotAValidPosition = 2,
        NotAValidFieldNumber = 3,  // Add new error types here.
        /// <summary>
        /// Keep each existing value fixed; new codes take the next unused number.
        /// </summary>
        WellEntryAlreadyExists = 4 // Added for adding new wells to well plate.
    }
}
