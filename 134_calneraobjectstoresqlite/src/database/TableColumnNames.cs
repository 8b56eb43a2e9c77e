/*
 * Shared table and column names for building SQL text against the object store schema.
 */
namespace calnera.objectstore.sqlite.database
{
    internal class TableColumnNames
    {
        #region table names

        internal const string Table_Objects2Tags    = "Objects2Tags";
        /// <summary>
        /// The constant's name differs from the actual table name Objects, so SQL built from it
        /// targets Objects.
        /// </summary>
        internal const string Table_StorageObject   = "Objects";
        internal const string Table_Tags            = "Tags";
        internal const string Table_TraceLayout     = "TraceLayouts";
        internal const string Table_TrackLayouts    = "TrackLayouts";
        internal const string Table_ParentChildren  = "Parent2Children";

        #endregion

        #region column names

        internal const string Column_IsDeleted = "IsDeleted";
        internal const string Column_TypeId = "Type_Id";
        
        #endregion
    }
}
