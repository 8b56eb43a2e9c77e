/*
 * Builds and caches one DbCommand per integer command ID on a single stored DbConnection.
 * GetCommand first looks in the cache array. On a miss it runs a switch that picks one of the
 * abstract builder methods a subclass must implement, then stores and returns the result.
 * Subclasses can use CreateDbCommand, which creates a text command on the stored connection,
 * prepares it and attaches typed positional parameters named @p0, @p1 and so on. Dispose releases
 * every cached command and empties the cache without touching the connection, so a later
 * GetCommand call builds a fresh command again.
 */
using System;
using System.Data;
using System.Data.Common;

namespace calnera.objectstore.sqlite.database
{
    /// <summary>
    /// Abstract base whose subclasses supply the SQL for each command by overriding the builder
    /// methods declared below. IDisposable here covers only the cached commands: Dispose never
    /// closes or disposes m_connection, so whoever created the connection stays responsible for it.
    /// </summary>
    internal abstract class DbCommandFactory : IDisposable
    {
        #region fields
        /// <summary>
        /// Every command this factory builds comes from this one connection through
        /// CreateDbCommand. It is assigned only in the constructor and is never replaced or
        /// disposed by this class.
        /// </summary>
        protected DbConnection m_connection = null;
        /// <summary>
        /// Cache indexed directly by command ID. The length of 106 lets IDs 1 to 105 be used as
        /// indexes with no offset; slot 0 is never filled because the switch has no case 0. Adding
        /// a new ID means raising this length, or the array read in GetCommand throws
        /// IndexOutOfRangeException for that ID.
        /// </summary>
        protected DbCommand[] m_commands = new DbCommand[106];
        #endregion fields

        #region constructor
        /// <summary>
        /// The connection is stored without a null check. A null connection does not fail here; it
        /// fails later, when a builder first calls CreateDbCommand and that calls
        /// m_connection.CreateCommand.
        /// </summary>
        internal DbCommandFactory(DbConnection connection)
        {
            m_connection = connection;
        }
        #endregion constructor

        #region DbCommand Factory
        /// <summary>
        /// Lazily builds a command and reuses it. For example, the first GetCommand(7) finds slot 7
        /// empty, calls GetInsertObjectCommand, stores the result in slot 7 and returns it. Every
        /// later GetCommand(7) returns that same object until Dispose. Because the instance is
        /// shared, parameter values set for an earlier execution are still on it, so each parameter
        /// must be set again before the next execution.
        /// </summary>
        internal DbCommand GetCommand(int commandID)
        {
            // The array read comes before any range check. A negative ID, or an ID of 106 or more,
            // throws IndexOutOfRangeException here rather than reaching the default case.
            DbCommand command = m_commands[commandID];
            // An empty slot means the command has not been built yet, or that its builder returned
            // null. In the second case the builder is simply called again on the next request,
            // because a null result is stored back as null.
            if (command != null)
            {
                return command;
            }
            // Each case maps one fixed ID to one builder, and the IDs follow the declaration order
            // of the abstract methods below. The case numbers, the builder list and the array
            // length must be changed together, or an ID will either throw on the array read or
            // fall through to null.
            switch (commandID)
            {
                // IDs start at 1. Slot 0 of the cache exists only so that an ID can index the
                // array directly.
                case 1:
                    command = GetDeleteGeometriesCommand();
                    break;
                case 2:
                    command = GetDeleteObjectsCommand();
                    break;
                case 3:
                    command = GetHasSegmentMeshCommand();
                    break;
                case 4:
                    command = GetInsertChildrenCommand();
                    break;
                case 5:
                    command = GetInsertGeometriesCommand();
                    break;
                case 6:
                    command = GetInsertGeometryCommand();
                    break;
                case 7:
                    command = GetInsertObjectCommand();
                    break;
                case 8:
                    command = GetInsertObjectWithIdCommand();
                    break;
                case 9:
                    command = GetInsertReplaceMeshCommand();
                    break;
                case 10:
                    command = GetInsertReplaceTraceLayoutCommand();
                    break;
                case 11:
                    command = GetInsertStyleRuleCommand();
                    break;
                case 12:
                    command = GetInsertStyleRuleWithIdCommand();
                    break;
                case 13:
                    command = GetInsertStyleRuleWithOrderCommand();
                    break;
                case 14:
                    command = GetInsertTrackLayoutCommand();
                    break;
                case 15:
                    command = GetObject_GetAllCommand();
                    break;
                case 16:
                    command = GetObject_NameCommand();
                    break;
                case 17:
                    command = GetObjectId_ForScopeCommand();
                    break;
                case 18:
                    command = GetObjectId_ForTagCommand();
                    break;
                case 19:
                    command = GetPF_CheckTableExistsCommand();
                    break;
                case 20:
                    command = GetPF_InsertIgnoreDefinitionCommand();
                    break;
                case 21:
                    command = GetPF_InsertUpdateValueCommand();
                    break;
                case 22:
                    command = GetPF_QueryDefinitionCommand();
                    break;
                case 23:
                    command = GetPF_QueryDefinitionsCommand();
                    break;
                case 24:
                    command = GetPF_QueryValueCommand();
                    break;
                case 25:
                    command = GetPF_QueryValuesSZTCommand();
                    break;
                case 26:
                    command = GetPF_QueryValuesSTCommand();
                    break;
                case 27:
                    command = GetPF_RemoveDefinitionCommand();
                    break;
                case 28:
                    command = GetPF_UpdateIdentifierCommand();
                    break;
                case 29:
                    command = GetQueryChildrenCommand();
                    break;
                case 30:
                    command = GetQueryChildrenRawCommand();
                    break;
                case 31:
                    command = GetQueryColorCommand();
                    break;
                case 32:
                    command = GetQueryGeometryCommand();
                    break;
                case 33:
                    command = GetQueryGeometryForIdCommand();
                    break;
                case 34:
                    command = GetQueryGeometryForObjectCommand();
                    break;
                case 35:
                    command = GetQueryGeometryZCommand();
                    break;
                case 36:
                    command = GetQueryGeometryXYZCommand();
                    break;
                case 37:
                    command = GetQueryGroupParentsCommand();
                    break;
                case 38:
                    command = GetQueryMeshCommand();
                    break;
                case 39:
                    command = GetQueryNameCommand();
                    break;
                case 40:
                    command = GetQueryObjectCommand();
                    break;
                case 41:
                    command = GetQueryObjectStyleCommand();
                    break;
                case 42:
                    command = GetQueryObjectTypeCommand();
                    break;
                case 43:
                    command = GetQueryParentsCommand();
                    break;
                case 44:
                    command = GetQueryRawObjectsForTagCommand();
                    break;
                case 45:
                    command = GetQueryScopeIdCommand();
                    break;
                case 46:
                    command = GetQueryScopeStyleRulesCommand();
                    break;
                case 47:
                    command = GetQueryStyleRuleByIdCommand();
                    break;
                case 48:
                    command = GetQueryStyleRuleCommand();
                    break;
                case 49:
                    command = GetQueryTagStyleRulesCommand();
                    break;
                case 50:
                    command = GetQueryTraceLayoutCommand();
                    break;
                case 51:
                    command = GetQueryTrackLayoutCommand();
                    break;
                case 52:
                    command = GetQueryTrackParentsCommand();
                    break;
                case 53:
                    command = GetRemoveChildrenCommand();
                    break;
                case 54:
                    command = GetRemoveGeometriesCommand();
                    break;
                case 55:
                    command = GetRemoveMeshCommand();
                    break;
                case 56:
                    command = GetRemoveObjectStyleCommand();
                    break;
                case 57:
                    command = GetRemoveObjectTagCommand();
                    break;
                case 58:
                    command = GetRemoveStyleRuleCommand();
                    break;
                case 59:
                    command = GetRemoveTraceLayoutCommand();
                    break;
                case 60:
                    command = GetResetAllCommand();
                    break;
                case 61:
                    command = GetSetBoundsCommand();
                    break;
                case 62:
                    command = GetSetColorCommand();
                    break;
                case 63:
                    command = GetSetNameCommand();
                    break;
                case 64:
                    command = GetSetObjectStyleCommand();
                    break;
                case 65:
                    command = GetSetScopeCommand();
                    break;
                case 66:
                    command = GetSetTagsCommand();
                    break;
                case 67:
                    command = GetSF_GetAllFeaturesCommand();
                    break;
                case 68:
                    command = GetSF_GetFeatureCommand();
                    break;
                case 69:
                    command = GetSF_GetAllFeatureValuesCommand();
                    break;
                case 70:
                    command = GetSF_GetFeatureValueCommand();
                    break;
                case 71:
                    command = GetSF_InsertFeatureCommand();
                    break;
                case 72:
                    command = GetSF_InsertFeatureValueCommand();
                    break;
                case 73:
                    command = GetSF_LoadDoubleCommand();
                    break;
                case 74:
                    command = GetSF_LoadInt32Command();
                    break;
                case 75:
                    command = GetSF_LoadInt64Command();
                    break;
                case 76:
                    command = GetSF_LoadStringCommand();
                    break;
                case 77:
                    command = GetSF_RemoveFeatureCommand();
                    break;
                case 78:
                    command = GetSF_RemoveDoubleCommand();
                    break;
                case 79:
                    command = GetSF_RemoveInt32Command();
                    break;
                case 80:
                    command = GetSF_RemoveInt64Command();
                    break;
                case 81:
                    command = GetSF_RemoveStringCommand();
                    break;
                case 82:
                    command = GetSF_SetDoubleCommand();
                    break;
                case 83:
                    command = GetSF_SetInt32Command();
                    break;
                case 84:
                    command = GetSF_SetInt64Command();
                    break;
                case 85:
                    command = GetSF_SetStringCommand();
                    break;
                case 86:
                    command = GetTag_ForIdCommand();
                    break;
                case 87:
                    command = GetTag_ForNameCommand();
                    break;
                case 88:
                    command = GetTag_ForNameScopeCommand();
                    break;
                case 89:
                    command = GetTag_ForObjectIdCommand();
                    break;
                case 90:
                    command = GetTag_ForScopeCommand();
                    break;
                case 91:
                    command = GetTag_GetNameCommand();
                    break;
                case 92:
                    command = GetTag_GetAllCommand();
                    break;
                case 93:
                    command = GetTag_InsertCommand();
                    break;
                case 94:
                    command = GetTag_InsertWithIdCommand();
                    break;
                case 95:
                    command = GetTag_SetNameCommand();
                    break;
                case 96:
                    command = GetTag_RemoveCommand();
                    break;
                case 97:
                    command = GetTag_UpdateDataCommand();
                    break;
                case 98:
                    command = GetTag_WithObjectsCommand();
                    break;
                case 99:
                    command = GetTag_WithObjectsForScopeCommand();
                    break;
                case 100:
                    command = GetUpdateGeometryCommand();
                    break;
                case 101:
                    command = GetUpdateGeometryBoundsCommand();
                    break;
                case 102:
                    command = GetUpdateMeshTransformCommand();
                    break;
                case 103:
                    command = GetUpdateParentBoundsCommand();
                    break;
                case 104:
                    command = GetUpdateStyleRuleCommand();
                    break;
                // 105 is the highest ID handled, which is why the cache array holds 106 slots.
                case 105:
                    command = GetUpdateTrackLayoutCommand();
                    break;
                // Reached only by ID 0, the one in-range index with no case. It returns null
                // without caching anything, so a caller passing an unknown ID gets null rather
                // than an exception and must check for it.
                default:
                    return null;
            }
            // Caching happens only after a successful build. If a builder throws, the slot stays
            // empty and the next call tries that builder again.
            m_commands[commandID] = command;
            return command;
        }
        #endregion DbCommand Factory

        #region Sqlite Helper
        /// <summary>
        /// The parameter is created through the command itself, so its concrete type belongs to the
        /// same provider as the command. Only the name and DbType are set; the value is left for
        /// the caller to assign before execution. Parameters end up in the collection in the order
        /// this method is called.
        /// </summary>
        protected void AddParam(DbCommand cmd, String name, DbType type)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = name;
            param.DbType = type;
            cmd.Parameters.Add(param);
        }
        protected DbCommand CreateDbCommand(String commandText, params DbType[] dataTypes)
        {
            DbCommand cmd = m_connection.CreateCommand();
            // Text means CommandText is run as raw SQL, not looked up as a stored procedure or
            // table name.
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = commandText;
            // Prepare is called on the command text alone, before the loop below adds any
            // parameter. The parameters are then attached to the command that has already been
            // prepared.
            cmd.Prepare();
            // The loop index becomes the parameter suffix, so the position of each DbType in the
            // argument list decides its name. Reordering the types renames the parameters and
            // changes which SQL placeholder each one binds to.
            for (int ii = 0; ii < dataTypes.Length; ++ii)
            {
                // Names are always "@p" followed by the zero-based index: @p0, @p1, @p2 and so on.
                this.AddParam(cmd, "@p" + ii, dataTypes[ii]);
            }
            return cmd;
        }
    
        #endregion Sqlite Helper

        //Queries for building DbCommands
        protected abstract DbCommand GetDeleteGeometriesCommand();
        /// <summary>
        /// Each builder is reached from exactly one case in GetCommand. IDs follow this declaration
        /// order, from 1 for GetDeleteGeometriesCommand to 105 for GetUpdateTrackLayoutCommand, so
        /// this one serves ID 2. A builder runs again only if its cache slot is still empty, which
        /// happens after Dispose, after a null result or after an exception.
        /// </summary>
        protected abstract DbCommand GetDeleteObjectsCommand();
        protected abstract DbCommand GetHasSegmentMeshCommand();
        protected abstract DbCommand GetInsertChildrenCommand();
        protected abstract DbCommand GetInsertGeometriesCommand();
        protected abstract DbCommand GetInsertGeometryCommand();
        protected abstract DbCommand GetInsertObjectCommand();
        protected abstract DbCommand GetInsertObjectWithIdCommand();
        protected abstract DbCommand GetInsertReplaceMeshCommand();
        protected abstract DbCommand GetInsertReplaceTraceLayoutCommand();
        protected abstract DbCommand GetInsertStyleRuleCommand();
        protected abstract DbCommand GetInsertStyleRuleWithIdCommand();
        protected abstract DbCommand GetInsertStyleRuleWithOrderCommand();
        protected abstract DbCommand GetInsertTrackLayoutCommand();
        protected abstract DbCommand GetObject_GetAllCommand();
        protected abstract DbCommand GetObject_NameCommand();
        protected abstract DbCommand GetObjectId_ForScopeCommand();
        protected abstract DbCommand GetObjectId_ForTagCommand();
        /// <summary>
        /// Serves ID 19, the first of the PF_ builders, which occupy IDs 19 through 28.
        /// </summary>
        protected abstract DbCommand GetPF_CheckTableExistsCommand();
        protected abstract DbCommand GetPF_InsertIgnoreDefinitionCommand();
        protected abstract DbCommand GetPF_InsertUpdateValueCommand();
        protected abstract DbCommand GetPF_QueryDefinitionCommand();
        protected abstract DbCommand GetPF_QueryDefinitionsCommand();
        protected abstract DbCommand GetPF_QueryValueCommand();
        protected abstract DbCommand GetPF_QueryValuesSZTCommand();
        protected abstract DbCommand GetPF_QueryValuesSTCommand();
        protected abstract DbCommand GetPF_RemoveDefinitionCommand();
        protected abstract DbCommand GetPF_UpdateIdentifierCommand();
        protected abstract DbCommand GetQueryChildrenCommand();
        protected abstract DbCommand GetQueryChildrenRawCommand();
        protected abstract DbCommand GetQueryColorCommand();
        protected abstract DbCommand GetQueryGeometryCommand();
        protected abstract DbCommand GetQueryGeometryForIdCommand();
        protected abstract DbCommand GetQueryGeometryForObjectCommand();
        protected abstract DbCommand GetQueryGeometryZCommand();
        protected abstract DbCommand GetQueryGeometryXYZCommand();
        protected abstract DbCommand GetQueryGroupParentsCommand();
        protected abstract DbCommand GetQueryMeshCommand();
        protected abstract DbCommand GetQueryNameCommand();
        protected abstract DbCommand GetQueryObjectCommand();
        protected abstract DbCommand GetQueryObjectStyleCommand();
        protected abstract DbCommand GetQueryObjectTypeCommand();
        protected abstract DbCommand GetQueryParentsCommand();
        protected abstract DbCommand GetQueryRawObjectsForTagCommand();
        protected abstract DbCommand GetQueryScopeIdCommand();
        protected abstract DbCommand GetQueryScopeStyleRulesCommand();
        protected abstract DbCommand GetQueryStyleRuleByIdCommand();
        protected abstract DbCommand GetQueryStyleRuleCommand();
        protected abstract DbCommand GetQueryTagStyleRulesCommand();
        protected abstract DbCommand GetQueryTraceLayoutCommand();
        /// <summary>
        /// Serves ID 51. The Query builders run from ID 29 here up to ID 52, the next declaration.
        /// </summary>
        protected abstract DbCommand GetQueryTrackLayoutCommand();
        protected abstract DbCommand GetQueryTrackParentsCommand();
        protected abstract DbCommand GetRemoveChildrenCommand();
        protected abstract DbCommand GetRemoveGeometriesCommand();
        protected abstract DbCommand GetRemoveMeshCommand();
        protected abstract DbCommand GetRemoveObjectStyleCommand();
        protected abstract DbCommand GetRemoveObjectTagCommand();
        protected abstract DbCommand GetRemoveStyleRuleCommand();
        protected abstract DbCommand GetRemoveTraceLayoutCommand();
        protected abstract DbCommand GetResetAllCommand();
        protected abstract DbCommand GetSetBoundsCommand();
        protected abstract DbCommand GetSetColorCommand();
        protected abstract DbCommand GetSetNameCommand();
        protected abstract DbCommand GetSetObjectStyleCommand();
        protected abstract DbCommand GetSetScopeCommand();
        protected abstract DbCommand GetSetTagsCommand();
        /// <summary>
        /// The SF_ builders occupy IDs 67 through 85, and the Tag_ builders occupy IDs 86 through
        /// 99. Inserting a new declaration in this list changes no existing ID. Its case and ID
        /// must be added to the switch separately, and the cache array must be enlarged if the ID
        /// goes past 105.
        /// </summary>
        protected abstract DbCommand GetSF_GetAllFeaturesCommand();
        protected abstract DbCommand GetSF_GetFeatureCommand();
        protected abstract DbCommand GetSF_GetAllFeatureValuesCommand();
        protected abstract DbCommand GetSF_GetFeatureValueCommand();
        protected abstract DbCommand GetSF_InsertFeatureCommand();
        protected abstract DbCommand GetSF_InsertFeatureValueCommand();
        protected abstract DbCommand GetSF_LoadDoubleCommand();
        protected abstract DbCommand GetSF_LoadInt32Command();
        protected abstract DbCommand GetSF_LoadInt64Command();
        protected abstract DbCommand GetSF_LoadStringCommand();
        protected abstract DbCommand GetSF_RemoveFeatureCommand();
        protected abstract DbCommand GetSF_RemoveDoubleCommand();
        protected abstract DbCommand GetSF_RemoveInt32Command();
        protected abstract DbCommand GetSF_RemoveInt64Command();
        protected abstract DbCommand GetSF_RemoveStringCommand();
        protected abstract DbCommand GetSF_SetDoubleCommand();
        protected abstract DbCommand GetSF_SetInt32Command();
        protected abstract DbCommand GetSF_SetInt64Command();
        protected abstract DbCommand GetSF_SetStringCommand();
        protected abstract DbCommand GetTag_ForIdCommand();
        protected abstract DbCommand GetTag_ForNameCommand();
        protected abstract DbCommand GetTag_ForNameScopeCommand();
        protected abstract DbCommand GetTag_ForObjectIdCommand();
        protected abstract DbCommand GetTag_ForScopeCommand();
        protected abstract DbCommand GetTag_GetNameCommand();
        protected abstract DbCommand GetTag_GetAllCommand();
        protected abstract DbCommand GetTag_InsertCommand();
        protected abstract DbCommand GetTag_InsertWithIdCommand();
        protected abstract DbCommand GetTag_SetNameCommand();
        protected abstract DbCommand GetTag_RemoveCommand();
        protected abstract DbCommand GetTag_UpdateDataCommand();
        protected abstract DbCommand GetTag_WithObjectsCommand();
        protected abstract DbCommand GetTag_WithObjectsForScopeCommand();
        protected abstract DbCommand GetUpdateGeometryCommand();
        protected abstract DbCommand GetUpdateGeometryBoundsCommand();
        protected abstract DbCommand GetUpdateMeshTransformCommand();
        protected abstract DbCommand GetUpdateParentBoundsCommand();
        protected abstract DbCommand GetUpdateStyleRuleCommand();
        /// <summary>
        /// Serves ID 105, the last case in the switch and the last slot in the cache array.
        /// </summary>
        protected abstract DbCommand GetUpdateTrackLayoutCommand();

        /// <summary>
        /// Disposes every command built so far. Slot 0 and any ID that was never requested are null
        /// and are skipped. The connection is left open and untouched, so commands can be built
        /// again on it afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (DbCommand command in m_commands)
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
            // Clearing the slots means a second Dispose call finds only nulls and disposes nothing
            // twice. It also means a later GetCommand sees every slot as empty and rebuilds its
            // command instead of returning a disposed one.
            Array.Clear(m_commands, 0, m_commands.Length);
        }
    }
}
