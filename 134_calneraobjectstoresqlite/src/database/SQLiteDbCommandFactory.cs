/*
 * Builds the parameterized SQLite commands that the DbCommandFactory base class hands out for
 * objects, geometries, parent-child links, tags, style rules, meshes, layouts and feature values.
 * Each override creates a command on the shared connection m_connection, sets plain SQL text and
 * declares @p0, @p1 … with a DbType, either through AddParam or by handing the types to
 * CreateDbCommand in placeholder order. Most reads of objects, children, parents and tags filter
 * on IsDeleted = 0, so soft-deleted objects stay hidden, while the Raw variants and a few by-id
 * lookups skip that filter. Several inserts end with SELECT last_insert_rowid(), so the batch's
 * result is the new row id. Three private helpers build the per-type feature load, remove and set
 * commands from the four table-name constants.
 */
namespace calnera.objectstore.sqlite.database
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Data.SQLite;

	internal class SQLiteDbCommandFactory : DbCommandFactory
	{
		/// <summary>
		/// These bracketed names are spliced directly into SQL text by the private feature helpers,
		/// so each must stay a complete, valid quoted SQLite identifier, brackets included.
		/// </summary>
		private const string Table_Features_Double = "[Features_Double]";
		private const string Table_Features_Int32 = "[Features_Int32]";
		private const string Table_Features_Int64 = "[Features_Int64]";
		private const string Table_Features_String = "[Features_String]";

		/// <summary>
		/// The connection goes to the base class; every command below is created from it through
		/// m_connection.
		/// </summary>
		internal SQLiteDbCommandFactory(DbConnection connection) : base(connection) 
		{}

		#region Commands

		/// <summary>
		/// Removes a single geometry row by its own Id, whereas GetRemoveGeometriesCommand removes
		/// every geometry of an object through Object_Id.
		/// </summary>
		protected override DbCommand GetDeleteGeometriesCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "DELETE FROM [Geometries] WHERE ([Id] = @p0);";

			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetDeleteObjectsCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText =
				"DELETE FROM [Geometries] WHERE ([Object_Id] = @p0);" +
				"DELETE FROM [Parent2Children] WHERE ([Parent_Id] = @p0) OR ([Child_Id] = @p0);" +
				"DELETE FROM [Objects2Tags] WHERE ([Object_Id] = @p0);" +
				"DELETE FROM [TrackLayouts] WHERE ([Id] = @p0);" +
				"DELETE FROM [Meshes] WHERE ([Id] = @p0);" +
				"DELETE FROM [TraceLayouts] WHERE ([Id] = @p0);" +
				"DELETE FROM [Objects] WHERE ([Id] = @p0);";

			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		/// <summary>
		/// Adds one link per run: p0 is the parent id and p1 is the child id. Linking several
		/// children means running it once per child with new parameter values.
		/// </summary>
		protected override DbCommand GetInsertChildrenCommand()
		{
			// insert children - better keep in transaction!

			DbCommand command = m_connection.CreateCommand();
		
			command.CommandType = CommandType.Text;
			command.CommandText = "INSERT INTO [Parent2Children]([Parent_Id], [Child_Id]) VALUES(@p0, @p1);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);

			return command;
		}

		/// <summary>
		/// Same SQL and parameter layout as GetInsertGeometryCommand, but with no last_insert_rowid
		/// read-back, so it suits inserts where the new geometry ids are not needed.
		/// </summary>
		protected override DbCommand GetInsertGeometriesCommand()
		{
			// insert geometries - better keep in transaction!

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "INSERT INTO [Geometries]([Bounds_X1], [Bounds_X2], [Bounds_Y1], [Bounds_Y2], [Bounds_Z1], [Bounds_Z2], [Data], [Object_Id], [Type_Id]) " +
								  "VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8);";
			command.Prepare();

			// The six Int32 bounds follow the column list: X1, X2, Y1, Y2, Z1, Z2. Then come the
			// blob, the owning object id as Int64, and the type id as a Byte.
			AddParam(command, "p0", DbType.Int32);
			AddParam(command, "p1", DbType.Int32);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int32);
			AddParam(command, "p4", DbType.Int32);
			AddParam(command, "p5", DbType.Int32);
			AddParam(command, "p6", DbType.Binary);
			AddParam(command, "p7", DbType.Int64);
			AddParam(command, "p8", DbType.Byte);

			return command;
		}

		/// <summary>
		/// Adds SELECT last_insert_rowid() after the INSERT, so running the batch yields the rowid
		/// the new geometry received.
		/// </summary>
		protected override DbCommand GetInsertGeometryCommand()
		{
			// insert data as blob

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "INSERT INTO [Geometries]([Bounds_X1], [Bounds_X2], [Bounds_Y1], [Bounds_Y2], [Bounds_Z1], [Bounds_Z2], [Data], [Object_Id], [Type_Id]) " +
								  "VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8); SELECT last_insert_rowid();";
			command.Prepare();

			AddParam(command, "p0", DbType.Int32);
			AddParam(command, "p1", DbType.Int32);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int32);
			AddParam(command, "p4", DbType.Int32);
			AddParam(command, "p5", DbType.Int32);
			AddParam(command, "p6", DbType.Binary);
			AddParam(command, "p7", DbType.Int64);
			AddParam(command, "p8", DbType.Byte);

			return command;
		}

		/// <summary>
		/// IsDeleted is written as the literal 0, so every object inserted here starts out live.
		/// The trailing SELECT returns the rowid SQLite assigned, which the caller needs as the
		/// object id.
		/// </summary>
		protected override DbCommand GetInsertObjectCommand()
		{
			// insert object - we need to retrieve ID so we have to request the insert ID back

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "INSERT INTO [Objects]([Name], [Bounds_X1], [Bounds_X2], [Bounds_Y1], [Bounds_Y2], [Bounds_Z1], [Bounds_Z2], [Bounds_T1], [Bounds_T2], [Color], [Scope_Id], [Type_Id], [IsDeleted]) " +
				"VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, 0); SELECT last_insert_rowid();";
			command.Prepare();

			// p0 is the name. p1 to p8 are the eight bounds in X1, X2, Y1, Y2, Z1, Z2, T1, T2
			// order. p9 is the colour, p10 the scope id and p11 the type as a Byte.
			AddParam(command, "p0", DbType.String);
			AddParam(command, "p1", DbType.Int32);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int32);
			AddParam(command, "p4", DbType.Int32);
			AddParam(command, "p5", DbType.Int32);
			AddParam(command, "p6", DbType.Int32);
			AddParam(command, "p7", DbType.Int32);
			AddParam(command, "p8", DbType.Int32);
			AddParam(command, "p9", DbType.Int32);
			AddParam(command, "p10", DbType.Int64);
			AddParam(command, "p11", DbType.Byte);

			return command;
		}

		/// <summary>
		/// The Id is supplied as p0, so every later placeholder sits one position higher than in
		/// GetInsertObjectCommand. For example, the colour is p10 here but p9 there.
		/// </summary>
		protected override DbCommand GetInsertObjectWithIdCommand()
		{
			// insert object - we need to retrieve ID so we have to request the insert ID back

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "INSERT INTO [Objects]([Id], [Name], [Bounds_X1], [Bounds_X2], [Bounds_Y1], [Bounds_Y2], [Bounds_Z1], [Bounds_Z2], [Bounds_T1], [Bounds_T2], [Color], [Scope_Id], [Type_Id], [IsDeleted]) " +
				"VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, 0); SELECT last_insert_rowid();";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.String);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int32);
			AddParam(command, "p4", DbType.Int32);
			AddParam(command, "p5", DbType.Int32);
			AddParam(command, "p6", DbType.Int32);
			AddParam(command, "p7", DbType.Int32);
			AddParam(command, "p8", DbType.Int32);
			AddParam(command, "p9", DbType.Int32);
			AddParam(command, "p10", DbType.Int32);
			AddParam(command, "p11", DbType.Int64);
			AddParam(command, "p12", DbType.Byte);

			return command;
		}

		protected override DbCommand GetInsertReplaceTraceLayoutCommand()
		{			
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// We cannot use FAIL here. This statement should work, even when there is already trace layout
			// with the specific ID
			command.CommandText = "INSERT OR REPLACE INTO [TraceLayouts]([Id],[Data]) VALUES(@p0, @p1);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Binary);
			
			return command;
		}

		/// <summary>
		/// On a conflict the replace rewrites all five non-key columns, Transformation included.
		/// GetUpdateMeshTransformCommand changes only Transformation.
		/// </summary>
		protected override DbCommand GetInsertReplaceMeshCommand()
		{
			// We cannot use FAIL here. This statement should work, even when there is already mesh
			// with the specific ID
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "INSERT OR REPLACE INTO [Meshes]([Id],[Data],[Transformation],[Materials],[Metadata],[Flags]) VALUES(@p0, @p1,@p2,@p3,@p4,@p5);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Binary);
			AddParam(command, "p2", DbType.Binary);
			AddParam(command, "p3", DbType.Binary);
			AddParam(command, "p4", DbType.Binary);
			AddParam(command, "p5", DbType.Int32);

			return command;
		}

		protected override DbCommand GetInsertStyleRuleCommand()
		{
			// one new tag - use scope for managing order
			// we have to select back the row right after insert opnly to get the
			// new Order. To do that in ONE sql statement is too complicated and impossible to read

			DbCommand command = m_connection.CreateCommand();

			command.CommandType = CommandType.Text;
			// The Order is computed inside the INSERT as one more than the highest Order already
			// in the same scope. If scope 5 holds orders 1, 2 and 3, the new rule gets 4. In an
			// empty scope MAX yields NULL, IFNULL turns it into 0, and the rule gets 1. @p1 is
			// used twice, as the filter scope and as the stored scope. The second statement
			// returns the whole inserted row, not just its id.
			command.CommandText = 
				"INSERT INTO [StyleRules] ([Tag_Id],[Order],[Scope],[Value]) " + 
				" VALUES (@p0, (SELECT IFNULL(MAX([Order]),0)+1 FROM [StyleRules] WHERE [Scope]=@p1), @p1, @p2);" +
				"SELECT[Id],[Tag_Id],[Order],[Scope],[Value] FROM[StyleRules] WHERE[Id] = last_insert_rowid(); ";
			
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);
			AddParam(command, "p2", DbType.String);

			return command;
		}

		/// <summary>
		/// Both Id and Order come from the caller. Nothing is computed or read back, so keeping the
		/// orders within a scope consistent is up to the caller.
		/// </summary>
		protected override DbCommand GetInsertStyleRuleWithIdCommand()
		{
			// insert style rule with already defined ID - order must already be defined too

			DbCommand command = m_connection.CreateCommand();

			command.CommandType = CommandType.Text;
			command.CommandText = "INSERT INTO [StyleRules] ([Id],[Tag_Id],[Order],[Scope],[Value]) VALUES(@p0, @p1, @p2, @p3, @p4);";

			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int64);
			AddParam(command, "p4", DbType.String);

			return command;
		}

		/// <summary>
		/// The caller supplies the Order, and the trailing SELECT returns the new rowid. The
		/// placeholders run Tag_Id, Order, Scope, Value, unlike the auto-order variant, which has
		/// no Order parameter.
		/// </summary>
		protected override DbCommand GetInsertStyleRuleWithOrderCommand()
		{
			// new tag with given order

			DbCommand command = m_connection.CreateCommand();

			command.CommandType = CommandType.Text;
			command.CommandText = "INSERT INTO [StyleRules] ([Tag_Id],[Order],[Scope],[Value]) VALUES(@p0, @p1, @p2, @p3); SELECT last_insert_rowid();";

			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int32);
			AddParam(command, "p2", DbType.Int64);
			AddParam(command, "p3", DbType.String);

			return command;
		}

		/// <summary>
		/// A plain INSERT with no OR REPLACE, so a key conflict raises an error instead of
		/// overwriting. Use GetUpdateTrackLayoutCommand to change an existing layout.
		/// </summary>
		protected override DbCommand GetInsertTrackLayoutCommand()
		{					
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "INSERT INTO [TrackLayouts]([Id],[Data]) VALUES(@p0, @p1);";
			command.Prepare();

			AddParam(command,"p0", DbType.Int64);
			AddParam(command,"p1", DbType.Binary);

			return command;
		}

		protected override DbCommand GetObject_GetAllCommand()
		{
			// Takes no parameters and returns every live object. The column list and order match
			// GetQueryObjectCommand, so one row layout serves both.
			string SQL =
				"SELECT [Type_Id],[Id],[Name],[Bounds_X1],[Bounds_X2],[Bounds_Y1],[Bounds_Y2]," +
				"[Bounds_Z1],[Bounds_Z2],[Bounds_T1],[Bounds_T2],[Color],[Scope_Id] " +
				"FROM [Objects] WHERE [IsDeleted]=0;";

			return CreateDbCommand(SQL);
		}

		protected override DbCommand GetObject_NameCommand()
		{
			// Unlike GetQueryNameCommand, this name lookup also requires IsDeleted = 0, so a
			// soft-deleted object yields no row.
			string SQL =
				"SELECT [Name]  FROM [Objects] WHERE [IsDeleted]=0 AND [Id]=@p0";

			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetObjectId_ForScopeCommand()
		{
			// Returns the ids of the live objects in one scope. An unknown scope gives an empty
			// result, not an error.
			string SQL = "SELECT [Id] FROM [Objects] WHERE [Scope_Id] = @p0 AND [IsDeleted]=0;";

			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetObjectId_ForTagCommand()
		{
			// The join through Objects2Tags drops links to soft-deleted objects and links whose
			// object row no longer exists.
			string SQL = "SELECT [o].[Id] FROM [Objects] AS [o] JOIN [Objects2Tags] as [o2t] ON [o].[Id]=[o2t].[Object_Id] " +
				"WHERE [o2t].[Tag_Id] = @p0 AND [o].[IsDeleted]=0;";

			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetPF_CheckTableExistsCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Lists table entries in sqlite_master named PersistentFeatures. An empty result means
			// the table does not exist yet. The command takes no parameters.
			command.CommandText = "SELECT * FROM (SELECT name, sql FROM sqlite_master WHERE type='table') WHERE name='PersistentFeatures'";
			command.Prepare();

			return command;
		}

		protected override DbCommand GetPF_InsertIgnoreDefinitionCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// The INSERT does nothing when a conflicting row already exists. The following SELECT
			// looks up the Id by Identifier, so the caller gets the Id whether the row was just
			// added or was already there.
			command.CommandText = "INSERT OR IGNORE INTO [PersistentFeatures] (Identifier, Factory, Data) VALUES (@p0, @p1, @p2);" +
				"SELECT Id FROM [PersistentFeatures] WHERE Identifier=@p0";
			command.Prepare();

			AddParam(command, "p0", DbType.String);
			AddParam(command, "p1", DbType.String);
			AddParam(command, "p2", DbType.String);

			return command;
		}

		protected override DbCommand GetPF_InsertUpdateValueCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Stores a value blob for one object and feature pair. If a row conflicts on a unique
			// key, it is replaced instead of duplicated.
			command.CommandText = "INSERT OR REPLACE INTO [PersistentFeatureValues]([Object_Id],[Feature_Id],[Value]) VALUES(@p0,@p1,@p2);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);
			AddParam(command, "p2", DbType.Binary);

			return command;
		}

		protected override DbCommand GetPF_QueryDefinitionCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "SELECT [Id],[Identifier],[Factory],[Data] FROM [PersistentFeatures] WHERE [Identifier]=@p0";
			command.Prepare();

			AddParam(command, "p0", DbType.String);

			return command;
		}

		protected override DbCommand GetPF_QueryDefinitionsCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Only definitions with a Factory are listed. Rows with a NULL Factory can still be
			// read one at a time through GetPF_QueryDefinitionCommand.
			command.CommandText = "SELECT [Id],[Identifier],[Factory],[Data] FROM [PersistentFeatures] WHERE [Factory] IS NOT NULL";
			command.Prepare();

			return command;
		}

		protected override DbCommand GetPF_QueryValueCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Both the object id and the feature id must match, so this yields the value for one
			// pair or no row at all.
			command.CommandText = "SELECT [Value] FROM [PersistentFeatureValues] WHERE [Object_Id]=@p0 AND [Feature_Id]=@p1;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);

			return command;
		}

		protected override DbCommand GetPF_QueryValuesSZTCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Z1 and T1 are compared with equality, not as a range. Only objects whose lower Z and
			// T bounds equal p2 and p3 exactly, within scope p1, return their value for feature
			// p0.
			command.CommandText = "SELECT [Object_Id], [Value] FROM [PersistentFeatureValues] JOIN [Objects] AS [o] ON [Object_Id]=[o].[Id] " +
				"WHERE [Feature_Id] = @p0 AND [o].[Scope_Id] = @p1 AND [o].[Bounds_Z1] = @p2 AND [o].[Bounds_T1]= @p3;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int32);

			return command;
		}

		protected override DbCommand GetPF_QueryValuesSTCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Same as the SZT query but without the Z condition: it filters on feature, scope and
			// exact lower T bound only.
			command.CommandText = "SELECT [Object_Id], [Value] FROM [PersistentFeatureValues] JOIN [Objects] AS [o] ON [Object_Id]=[o].[Id] " +
				"WHERE [Feature_Id] = @p0 AND [o].[Scope_Id] = @p1 AND [o].[Bounds_T1]= @p2;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);
			AddParam(command, "p2", DbType.Int32);

			return command;
		}

		protected override DbCommand GetPF_RemoveDefinitionCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Removes the definition by Identifier only. Rows in PersistentFeatureValues are not
			// touched by this statement.
			command.CommandText = "DELETE FROM [PersistentFeatures] WHERE [Identifier]=@p0";
			command.Prepare();

			AddParam(command, "p0", DbType.String);

			return command;
		}

		protected override DbCommand GetPF_UpdateIdentifierCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// @p1 appears before @p0 in the SQL, but the parameters are declared p0 = Id (Int64)
			// and then p1 = new Identifier (String). Parameters bind by name, so the position in
			// the SQL does not matter.
			command.CommandText = "UPDATE [PersistentFeatures] SET [Identifier]=@p1 WHERE [Id]=@p0";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.String);

			return command;
		}

		protected override DbCommand GetQueryChildrenCommand()
		{
			// get all children relevant to given parent

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// The INNER JOIN with IsDeleted = 0 drops links whose child is soft-deleted or has no
			// Objects row.
			command.CommandText = "SELECT [Child_Id] FROM [Parent2Children] AS [P2C] INNER JOIN [Objects] AS [OBJ] ON ([P2C].[Child_Id] = [OBJ].[Id] AND [OBJ].[IsDeleted] = 0) WHERE [P2C].[Parent_Id] = @p0";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryChildrenRawCommand()
		{
			// get all children relevant to given parent
			// without filtering for IsDeleted! This is used internally because otherwise there wouldn't be any possibility
			// to actually delete a soft deleted object

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Reads the link table alone, so soft-deleted children and children without an object
			// row are still returned.
			command.CommandText = "SELECT [Child_Id] FROM [Parent2Children] AS [P2C] WHERE [P2C].[Parent_Id] = @p0";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryColorCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// There is no IsDeleted filter, so the colour of a soft-deleted object can still be
			// read.
			command.CommandText = "SELECT [Color] FROM [Objects] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryTraceLayoutCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "SELECT [Id],[Data] FROM [TraceLayouts] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryGeometryCommand()
		{
			// Takes no parameters and returns every geometry whose owning object is live. The join
			// also drops geometries whose Object_Id has no Objects row.
			string SQL = "SELECT [G].[Type_Id],[G].[Id],[G].[Bounds_X1],[G].[Bounds_X2],[G].[Bounds_Y1],[G].[Bounds_Y2]," +
											   "[G].[Bounds_Z1],[G].[Bounds_Z2],[G].[Data] " +
											   "FROM [Geometries] AS [G] JOIN [Objects] ON [G].[Object_Id] = [Objects].[Id]" +
											   " WHERE [Objects].[IsDeleted]=0";
			return CreateDbCommand(SQL);
		}

		protected override DbCommand GetQueryGeometryForIdCommand()
		{
			// Looks up one geometry by its own Id. There is no join to Objects, so geometries of
			// soft-deleted objects are returned too.
			string SQL = "SELECT [Type_Id],[Id],[Bounds_X1],[Bounds_X2],[Bounds_Y1],[Bounds_Y2]," +
					"[Bounds_Z1],[Bounds_Z2],[Data] FROM [Geometries] WHERE ([Id] = @p0);";

			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetQueryGeometryForObjectCommand()
		{
			// Returns all geometries owned by object p0, with no IsDeleted check on the owner.
			string SQL = "SELECT [Type_Id],[Id],[Bounds_X1],[Bounds_X2],[Bounds_Y1],[Bounds_Y2]," +
												"[Bounds_Z1],[Bounds_Z2],[Data] FROM [Geometries] WHERE ([Object_Id] = @p0);";

			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetQueryGeometryZCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText =
				"SELECT [Type_Id],[Id],[Bounds_X1],[Bounds_X2],[Bounds_Y1],[Bounds_Y2]," +
				"[Bounds_Z1],[Bounds_Z2],[Data] " +
				"FROM [Geometries] WHERE ([Object_Id] = @p0 AND Bounds_Z2 >= @p1 AND Bounds_Z1 <= @p2);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int32);
			AddParam(command, "p2", DbType.Int32);

			return command;
		}

		protected override DbCommand GetQueryGeometryXYZCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText =
				"SELECT [Type_Id],[Id],[Bounds_X1],[Bounds_X2],[Bounds_Y1],[Bounds_Y2]," +
				"[Bounds_Z1],[Bounds_Z2],[Data] " +
				"FROM [Geometries] WHERE ([Object_Id] = @p0 AND Bounds_X2 >= @p1 AND Bounds_X1 <= @p2 AND Bounds_Y2 >= @p3 AND Bounds_Y1 <= @p4 AND Bounds_Z2 >= @p5 AND Bounds_Z1 <= @p6);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int32);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int32);
			AddParam(command, "p4", DbType.Int32);
			AddParam(command, "p5", DbType.Int32);
			AddParam(command, "p6", DbType.Int32);

			return command;
		}

		protected override DbCommand GetQueryGroupParentsCommand()
		{
			// get all group parents relevant to given child

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Like GetQueryParentsCommand, but also requires the parent's Type_Id to be 60.
			// Parents of any other type are left out.
			command.CommandText =
				"SELECT [Parent_Id] FROM [Parent2Children] AS [P2C] " +
				"INNER JOIN [Objects] AS [PARENT] ON([P2C].[Parent_Id] = [PARENT].[Id] AND [PARENT].[Type_Id] = 60 AND [PARENT].[IsDeleted] = 0) " +
				"WHERE[P2C].[Child_Id] = @p0";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryMeshCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Returns the mesh row, Flags included. No row means no mesh is stored under that Id.
			command.CommandText = "SELECT [Id],[Data],[Transformation],[Materials],[Metadata],[Flags] FROM [Meshes] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryNameCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "SELECT [Name] FROM [Objects] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryObjectCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;

			// deletion might be in process but maybe not done yet (e.g. when wew have huge tasks)
			// therefore we need to filter here

			command.CommandText =
				"SELECT [Type_Id],[Id],[Name],[Bounds_X1],[Bounds_X2],[Bounds_Y1],[Bounds_Y2]," +
				"[Bounds_Z1],[Bounds_Z2],[Bounds_T1],[Bounds_T2],[Color],[Scope_Id] " +
				"FROM [Objects]" +
				"WHERE ([Id] = @p0 AND [IsDeleted] = 0);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryObjectStyleCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Reads the style stored under one object id. An object without a style yields no row.
			command.CommandText = "SELECT [Id],[Value] FROM [ObjectStyles] WHERE ([Id] = @p0);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryObjectTypeCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// There is no IsDeleted filter, so the type of a soft-deleted object is still
			// returned.
			command.CommandText = "SELECT [Type_Id] FROM [Objects] WHERE ([Id] = @p0);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryParentsCommand()
		{
			// get all parents relevant to given child

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Returns only parents that exist in Objects and are not soft-deleted. The parent's
			// type is not restricted.
			command.CommandText = "SELECT [Parent_Id] FROM [Parent2Children] AS [P2C] INNER JOIN [Objects] AS [OBJ] ON([P2C].[Parent_Id] = [OBJ].[Id] AND [OBJ].[IsDeleted] = 0) WHERE[P2C].[Child_Id] = @p0";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryRawObjectsForTagCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Reads Objects2Tags directly, with no join to Objects, so ids of soft-deleted objects
			// are included.
			command.CommandText = "SELECT [Object_Id] FROM [Objects2Tags] WHERE [Tag_Id] = @p0";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryTagStyleRulesCommand()
		{
			// The LEFT JOIN keeps rules whose Tag_Id has no matching Tags row; the Name column is
			// NULL for them.
			string SQL =
				"SELECT S.[Id],S.[Tag_Id],S.[Order],S.[Scope],S.[Value],T.[Name] " +
				"FROM [StyleRules] AS [S] LEFT JOIN [Tags] AS [T] ON (T.Id = S.Tag_Id) WHERE ([Tag_Id] = @p0);";

			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetQueryScopeIdCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// There is no IsDeleted filter. An unknown id gives no row.
			command.CommandText = "SELECT [Scope_Id] FROM [Objects] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryScopeStyleRulesCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Same column layout as the tag-based rule query, filtered by the rule's Scope instead
			// of its Tag_Id.
			command.CommandText = "SELECT S.[Id],S.[Tag_Id],S.[Order],S.[Scope],S.[Value],T.[Name] " +
								  "FROM [StyleRules] AS [S] LEFT JOIN [Tags] AS [T] ON (T.Id = S.Tag_Id) WHERE ([Scope] = @p0);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryStyleRuleByIdCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// The S.[Id] qualification is needed because both joined tables have an Id column.
			command.CommandText = "SELECT S.[Id],S.[Tag_Id],S.[Order],S.[Scope],S.[Value],T.[Name] " +
				"FROM [StyleRules] AS [S] LEFT JOIN [Tags] AS [T] ON (T.Id = S.Tag_Id) WHERE (S.[Id] = @p0);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryStyleRuleCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Takes no parameters and returns every style rule with its tag name, or NULL where
			// the tag row is missing.
			command.CommandText = "SELECT S.[Id],S.[Tag_Id],S.[Order],S.[Scope],S.[Value],T.[Name] " +
								  "FROM [StyleRules] AS [S] LEFT JOIN [Tags] AS [T] ON (T.Id = S.Tag_Id);";
			command.Prepare();

			return command;
		}

		protected override DbCommand GetQueryTrackLayoutCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Reads one track layout by Id. No row means nothing is stored under that Id.
			command.CommandText = "SELECT [Id],[Data] FROM [TrackLayouts] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetQueryTrackParentsCommand()
		{
			// get all tracks parents relevant to given child
			// a tracks parent has forcibly to be a track again!

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Like GetQueryParentsCommand, but also requires the parent's Type_Id to be 40.
			command.CommandText =
				"SELECT [Parent_Id] FROM [Parent2Children] AS [P2C] " +
				"INNER JOIN [Objects] AS [PARENT] ON([P2C].[Parent_Id] = [PARENT].[Id] AND [PARENT].[Type_Id] = 40 AND [PARENT].[IsDeleted] = 0) " +
				"WHERE[P2C].[Child_Id] = @p0";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetRemoveChildrenCommand()
		{
			// remove one child - better keep in transaction!

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Both ids must match, so only one specific link is removed and the child's other
			// parents are kept.
			command.CommandText = "DELETE FROM [Parent2Children] WHERE ([Parent_Id] = @p0 AND [Child_Id] = @p1);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);

			return command;
		}

		protected override DbCommand GetRemoveTraceLayoutCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Deletes by Id. A missing Id affects no rows and does not raise an error.
			command.CommandText = "DELETE FROM [TraceLayouts] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}
		protected override DbCommand GetRemoveGeometriesCommand()
		{
			// remove all previous geometries for given ID

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Removes every geometry of object p0 at once, whatever its geometry Id.
			command.CommandText = "DELETE FROM [Geometries] WHERE [Object_Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetRemoveMeshCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Deletes the mesh row by Id. A missing Id affects no rows.
			command.CommandText = "DELETE FROM [Meshes] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetRemoveObjectStyleCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Deletes the style stored under object id p0.
			command.CommandText = "DELETE FROM [ObjectStyles] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetRemoveObjectTagCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// INDEXED BY makes SQLite use the named index for the lookup. If that index does not
			// exist, preparing the statement fails instead of silently scanning the table.
			command.CommandText = "DELETE FROM [Objects2Tags] INDEXED BY [IdxObjects2Tags_By_Object] WHERE ([Object_Id] = @p0 AND [Tag_Id] = @p1);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);

			return command;
		}

		protected override DbCommand GetRemoveStyleRuleCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Removes one rule by its Id. Orders of the remaining rules in the scope are not
			// renumbered.
			command.CommandText = "DELETE FROM [StyleRules] WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetResetAllCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Takes no parameters and empties every listed table. Tables referring to objects come
			// first, then Objects, then FeatureValues before Features, StyleRules before Tags, and
			// the aggregation tables last.
			command.CommandText =
@"
-- everything referencing objects
DELETE FROM [Geometries];
DELETE FROM [Features_Double];
DELETE FROM [Features_Int32];
DELETE FROM [Features_Int64];
DELETE FROM [Features_String];
DELETE FROM [Meshes];
DELETE FROM [Objects2Tags];
DELETE FROM [ObjectStyles];
DELETE FROM [Parent2Children];
DELETE FROM [PersistentFeatureValues];
DELETE FROM [TrackLayouts];
DELETE FROM [TraceLayouts];
-- objects
DELETE FROM [Objects];
-- features
DELETE FROM [FeatureValues];
DELETE FROM [Features];
DELETE FROM [PersistentFeatures];
-- tags
DELETE FROM [StyleRules];
DELETE FROM [Tags];
-- aggregation
DELETE FROM [AggregationStatistics];
DELETE FROM [AggregationFeatures];
DELETE FROM [AggregationRegions];
DELETE FROM [AggregationRuns];
";
			command.Prepare();

			return command;
		}

		protected override DbCommand GetSetBoundsCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// p0 to p7 are the eight bounds in X1, X2, Y1, Y2, Z1, Z2, T1, T2 order, and p8 is the
			// object Id.
			command.CommandText =
				"UPDATE [Objects] SET [Bounds_X1]=@p0,[Bounds_X2]=@p1,[Bounds_Y1]=@p2,[Bounds_Y2]=@p3,[Bounds_Z1]=@p4, [Bounds_Z2]=@p5,[Bounds_T1]=@p6,[Bounds_T2]=@p7 " +
				"WHERE [Id] = @p8;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int32);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int32);
			AddParam(command, "p4", DbType.Int32);
			AddParam(command, "p5", DbType.Int32);
			AddParam(command, "p6", DbType.Int32);
			AddParam(command, "p7", DbType.Int32);
			AddParam(command, "p8", DbType.Int64);

			return command;
		}

		protected override DbCommand GetSetColorCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// The Id is p0 even though it appears last in the SQL. Parameters bind by name, so
			// only the declared names matter.
			command.CommandText = "UPDATE [Objects] SET [Color] = @p1 WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int32);

			return command;
		}

		protected override DbCommand GetSetNameCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Same layout as the colour update: p0 is the Id and p1 is the new name.
			command.CommandText = "UPDATE [Objects] SET [Name] = @p1 WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.String);

			return command;
		}

		protected override DbCommand GetSetObjectStyleCommand()
		{
			// insert or update one object style depending of conflict resolution

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Writes one style per object id. An existing style under that id is replaced,
			// otherwise a new row is added.
			command.CommandText = "INSERT OR REPLACE INTO [ObjectStyles]([Id],[Value]) VALUES(@p0, @p1);";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.String);

			return command;
		}

		protected override DbCommand GetSetScopeCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Moves the object to scope p1. Objects linked to it as children are not changed by
			// this statement.
			command.CommandText = "UPDATE [Objects] SET [Scope_Id] = @p1 WHERE [Id] = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);

			return command;
		}

		protected override DbCommand GetSetTagsCommand()
		{
			// insert tag relative to object - better keep in transaction!

			DbCommand command = m_connection.CreateCommand();
			
			command.CommandType = CommandType.Text;
			// A plain INSERT of one object-tag link, so running it once per tag builds up the set
			// of tags for an object.
			command.CommandText = "INSERT INTO [Objects2Tags]([Object_Id], [Tag_Id]) VALUES(@p0, @p1);";

			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);

			return command;
		}

		protected override DbCommand GetSF_GetAllFeaturesCommand()
		{
			// Takes no parameters and returns every feature definition.
			string SQL = "SELECT [Id],[Identifier],[FactoryId],[Name],[Parameter] FROM Features"; // no WHERE condition => get all
			return CreateDbCommand(SQL);
		}

		protected override DbCommand GetSF_GetFeatureCommand()
		{
			// Looks up one feature definition by its Identifier string.
			string SQL = "SELECT [Id],[Identifier],[FactoryId],[Name],[Parameter] FROM Features WHERE [Identifier]=@p0;";
			return CreateDbCommand(SQL, DbType.String);
		}

		protected override DbCommand GetSF_GetAllFeatureValuesCommand()
		{
			// Lists the value definitions that belong to feature Id p0.
			string SQL = "SELECT [Id],[Identifier],[Name],[Unit],[Type],[Feature_Id] FROM FeatureValues WHERE [Feature_Id]=@p0;";
			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetSF_GetFeatureValueCommand()
		{
			// Resolves a value definition from a pair of identifiers, the feature's (p0) and the
			// value's (p1). The same value identifier under a different feature does not match.
			string SQL = "SELECT [V].[Id],[V].[Identifier],[V].[Name],[V].[Unit],[V].[Type],[V].[Feature_Id] FROM FeatureValues AS [V] " +
				"JOIN Features AS [F] ON [V].[Feature_Id] = [F].[Id]  WHERE [F].[Identifier]=@p0 AND [V].[Identifier]=@p1;";
			return CreateDbCommand(SQL, DbType.String, DbType.String);
		}

		protected override DbCommand GetSF_InsertFeatureCommand()
		{
			// Returns the new feature's rowid, which GetSF_GetAllFeatureValuesCommand and the
			// value insert then use as Feature_Id.
			string SQL = "INSERT INTO [Features]([Identifier],[FactoryId],[Name],[Parameter]) VALUES (@p0,@p1,@p2,@p3); SELECT last_insert_rowid();";
			return CreateDbCommand(SQL, DbType.String, DbType.String, DbType.String, DbType.String);
		}

		protected override DbCommand GetSF_InsertFeatureValueCommand()
		{
			// Type is stored as a Byte, and Feature_Id (p4) links the value to its feature row.
			string SQL = "INSERT INTO [FeatureValues]([Identifier],[Name],[Unit],[Type],[Feature_Id]) VALUES (@p0,@p1,@p2,@p3,@p4); SELECT last_insert_rowid();";
			return CreateDbCommand(SQL, DbType.String, DbType.String, DbType.String, DbType.Byte, DbType.Int64);
		}

		protected override DbCommand GetSF_LoadDoubleCommand()
		{
			// The four load commands differ only in the table they read; the helper builds the
			// same SELECT for each.
			return GetLoadFeatureCommand(Table_Features_Double);
		}

		protected override DbCommand GetSF_LoadInt32Command()
		{
			return GetLoadFeatureCommand(Table_Features_Int32);
		}

		protected override DbCommand GetSF_LoadInt64Command()
		{
			return GetLoadFeatureCommand(Table_Features_Int64);
		}

		protected override DbCommand GetSF_LoadStringCommand()
		{
			return GetLoadFeatureCommand(Table_Features_String);
		}

		protected override DbCommand GetSF_RemoveFeatureCommand()
		{
			// Deletes only the Features row. FeatureValues rows are not removed by this statement.
			string SQL = "DELETE FROM [Features] WHERE ([Identifier]=@p0);";
			return CreateDbCommand(SQL, DbType.String);
		}

		protected override DbCommand GetSF_RemoveDoubleCommand()
		{
			// The four remove commands share GetRemoveFeatureCommand and differ only in the table
			// constant.
			return GetRemoveFeatureCommand(Table_Features_Double);
		}

		protected override DbCommand GetSF_RemoveInt32Command()
		{
			return GetRemoveFeatureCommand(Table_Features_Int32);
		}

		protected override DbCommand GetSF_RemoveInt64Command()
		{
			return GetRemoveFeatureCommand(Table_Features_Int64);
		}

		protected override DbCommand GetSF_RemoveStringCommand()
		{
			return GetRemoveFeatureCommand(Table_Features_String);
		}

		protected override DbCommand GetSF_SetDoubleCommand()
		{
			// The DbType passed with the table sets how @p2, the stored value, is bound: Double
			// here, then Int32, Int64 and String for the other three.
			return GetSetFeatureCommand(Table_Features_Double, DbType.Double);
		}

		protected override DbCommand GetSF_SetInt32Command()
		{
			return GetSetFeatureCommand(Table_Features_Int32, DbType.Int32);
		}

		protected override DbCommand GetSF_SetInt64Command()
		{
			return GetSetFeatureCommand(Table_Features_Int64, DbType.Int64);
		}

		protected override DbCommand GetSF_SetStringCommand()
		{
			return GetSetFeatureCommand(Table_Features_String, DbType.String);
		}

		protected override DbCommand GetTag_ForIdCommand()
		{
			// Returns at most the one tag with this Id.
			string SQL = "SELECT [Id],[Name],[Scope_Id],[Data] FROM [Tags] WHERE [Id] = @p0;";
			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetTag_ForNameCommand()
		{
			// Matches on name alone, so tags sharing a name in different scopes all come back.
			string SQL = "SELECT [Id],[Name],[Scope_Id],[Data] FROM [Tags] WHERE [Name] = @p0 AND [Name] = @p0;";
			return CreateDbCommand(SQL, DbType.String);
		}

		protected override DbCommand GetTag_ForNameScopeCommand()
		{
			// Narrows the name lookup to one scope: p0 is the name and p1 the scope id.
			string SQL = "SELECT [Id],[Name],[Scope_Id],[Data] FROM [Tags] WHERE [Name] = @p0 AND [Scope_Id] = @p1;";
			return CreateDbCommand(SQL, DbType.String, DbType.Int64);
		}

		protected override DbCommand GetTag_ForObjectIdCommand()
		{
			// Returns the tags attached to object p0 through Objects2Tags, without checking the
			// object's IsDeleted flag.
			string SQL = "SELECT [T].[Id],[T].[Name],[T].[Scope_Id],[T].[Data] FROM [Tags] AS [T]" +
				" INNER JOIN [Objects2Tags] AS [O2T] ON [T].[Id] = [O2T].[Tag_Id] WHERE ([O2T].[Object_Id] = @p0);";

			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetTag_ForScopeCommand()
		{
			// Returns every tag in scope p0, whether or not any object uses it.
			string SQL = "SELECT [Id],[Name],[Scope_Id],[Data] FROM [Tags] WHERE [Scope_Id] = @p0;";

			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetTag_GetNameCommand()
		{
			string SQL = "SELECT [Name] FROM [Tags] WHERE [Id] = @p0;";
			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetTag_GetAllCommand()
		{
			// Takes no parameters and returns every tag, including ones no object uses.
			string SQL = "SELECT [Id],[Name],[Scope_Id],[Data] FROM [Tags]";  // no WHERE condition => get all

			return CreateDbCommand(SQL);
		}

		protected override DbCommand GetTag_InsertCommand()
		{
			// Returns the rowid SQLite assigned to the new tag.
			string SQL = "INSERT INTO [Tags]([Name],[Scope_Id],[Data]) VALUES(@p0,@p1,@p2); SELECT last_insert_rowid();";
			return CreateDbCommand(SQL, DbType.String, DbType.Int64, DbType.String);
		}

		protected override DbCommand GetTag_InsertWithIdCommand()
		{
			// The caller supplies the Id, so last_insert_rowid reports the rowid of that inserted
			// row.
			string SQL = "INSERT INTO [Tags]([Id],[Name],[Scope_Id],[Data]) VALUES(@p0,@p1,@p2,@p3); SELECT last_insert_rowid();";
			return CreateDbCommand(SQL, DbType.Int64, DbType.String, DbType.Int64, DbType.String);
		}

		protected override DbCommand GetTag_SetNameCommand()
		{
			// p0 is the tag Id and p1 the new name.
			string SQL = "UPDATE [Tags] SET [Name] = @p1 WHERE [Id]=@p0;";
			return CreateDbCommand(SQL, DbType.Int64, DbType.String);
		}

		protected override DbCommand GetTag_RemoveCommand()
		{
			// Three statements share @p0. The tag's style rules and its object links are removed
			// first, then the Tags row itself.
			string SQL = "DELETE FROM [StyleRules] WHERE [Tag_Id] = @p0;" +
						"DELETE FROM [Objects2Tags] INDEXED BY [IdxObjects2Tags_By_Tag] WHERE [Tag_Id] = @p0;" +
						"DELETE FROM [Tags] WHERE [Id] = @p0;";
			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetTag_UpdateDataCommand()
		{
			// p0 is the tag Id and p1 the new Data string.
			string SQL = "UPDATE [Tags] SET [Data] = @p1 WHERE [Id] = @p0";
			return CreateDbCommand(SQL, DbType.Int64, DbType.String);
		}

		protected override DbCommand GetTag_WithObjectsCommand()
		{
			// current query to resolve truly used tags is a bit more complicated. There may be "unused" tags still in table
			// or there are assigned tags but for objects that are in the process to being deleted (stalled operations?)

			string SQL =
				"SELECT [T].[Id],[T].[Name],[T].[Scope_Id],[T].[Data] " +
				"FROM [Tags] AS [T] WHERE EXISTS " +
				"(" +
				"   SELECT 1" +
				"   FROM [Objects2Tags] AS [OT]" +
				"   INNER JOIN [Objects] AS [O] ON [OT].[Object_Id] = [O].[Id]" +
				"   WHERE [T].[Id] = [OT].[Tag_Id] AND [O].[IsDeleted]=0)";

			return CreateDbCommand(SQL);
		}

		protected override DbCommand GetTag_WithObjectsForScopeCommand()
		{
			// Same EXISTS test as GetTag_WithObjectsCommand, restricted to tags in scope p0.
			string SQL =
				"SELECT [T].[Id],[T].[Name],[T].[Scope_Id],[T].[Data] " +
				"FROM [Tags] AS [T] WHERE [T].[Scope_Id] = @p0 AND EXISTS " +
				"(" +
				"   SELECT 1" +
				"   FROM [Objects2Tags] AS [OT]" +
				"   INNER JOIN [Objects] AS [O] ON [OT].[Object_Id] = [O].[Id]" +
				"   WHERE [T].[Id] = [OT].[Tag_Id] AND [O].[IsDeleted]=0)";

			return CreateDbCommand(SQL, DbType.Int64);
		}

		protected override DbCommand GetUpdateGeometryCommand()
		{
			// update data as blob

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Object_Id is not in the SET list, so a geometry cannot move to another object
			// through this command. p7 is the type as a Byte and p8 the geometry Id, an order that
			// differs from the insert commands.
			command.CommandText =
				"UPDATE [Geometries] SET [Bounds_X1]=@p0,[Bounds_X2]=@p1,[Bounds_Y1]=@p2,[Bounds_Y2]=@p3,[Bounds_Z1]=@p4,[Bounds_Z2]=@p5,[Data]=@p6,[Type_Id]=@p7 WHERE [Id]=@p8;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int32);
			AddParam(command, "p1", DbType.Int32);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int32);
			AddParam(command, "p4", DbType.Int32);
			AddParam(command, "p5", DbType.Int32);
			AddParam(command, "p6", DbType.Binary);
			AddParam(command, "p7", DbType.Byte);
			AddParam(command, "p8", DbType.Int64);

			return command;
		}

		protected override DbCommand GetUpdateMeshTransformCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Changes only Transformation. Data, Materials, Metadata and Flags are kept.
			command.CommandText = "UPDATE [Meshes] SET [Transformation]=@p1 WHERE [Id]=@p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Binary);

			return command;
		}

		protected override DbCommand GetUpdateParentBoundsCommand()
		{
			// very advanced query using a SQLite Common Table Expression

			// WITH allows us to create multiple “inline” tables that persist for the duration of the current query
			// the coalesce function returns the first non-NULL argument, so when there are neither children
			// nor geometries the bounds become 0

			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// BOUNDS has one aggregate row for the live children and one for the geometries; an
			// aggregate with no matching rows still yields a row of NULLs. The geometry row puts
			// NULL in T, so T comes only from children. MAX_BOUNDS takes MIN and MAX over both
			// rows, skipping NULLs, and COALESCE turns "nothing found" into 0. Example: children
			// spanning X 0..10 and 5..20 with a geometry at X -3..4 give X1 = -3 and X2 = 20. T is
			// overwritten only when Type_Id is 60; other objects keep their T bounds.
			command.CommandText =
@"WITH
[BOUNDS] AS 
(
-- get max bounds from all children
SELECT
	MIN([OBJ].Bounds_X1) AS X1, MAX([OBJ].Bounds_X2) AS X2,
	MIN([OBJ].Bounds_Y1) AS Y1, MAX([OBJ].Bounds_Y2) AS Y2,
	MIN([OBJ].Bounds_Z1) AS Z1, MAX([OBJ].Bounds_Z2) AS Z2,
	MIN([OBJ].Bounds_T1) AS T1, MAX([OBJ].Bounds_T2) AS T2
FROM  [Parent2Children] AS [P2C] 
    INNER JOIN [Objects] AS [OBJ] ON ([P2C].[Child_Id] = [OBJ].[Id] AND [OBJ].[IsDeleted] = 0)
WHERE [P2C].[Parent_Id] = @p0

UNION

-- get max bounds from geometry
SELECT
	MIN([GEO].Bounds_X1), MAX([GEO].Bounds_X2),
	MIN([GEO].Bounds_Y1), MAX([GEO].Bounds_Y2),
	MIN([GEO].Bounds_Z1), MAX([GEO].Bounds_Z2),
	NULL, NULL
FROM
    [Geometries] AS [GEO]
WHERE [GEO].Object_Id = @p0
),

-- use min/max for X/Y/Z over children and geometries, use 0 if no children and no geometries
-- use min/max for T over children, use 0 if no children
[MAX_BOUNDS] AS
(
SELECT
    COALESCE(MIN(X1),0) AS X1, COALESCE(MAX(X2),0) AS X2,
    COALESCE(MIN(Y1),0) AS Y1, COALESCE(MAX(Y2),0) AS Y2,
    COALESCE(MIN(Z1),0) AS Z1, COALESCE(MAX(Z2),0) AS Z2,
    COALESCE(MIN(T1),0) AS T1, COALESCE(MAX(T2),0) AS T2
FROM
    [BOUNDS]
)

-- use MAX_Bounds, update T only for groups
UPDATE OR FAIL [Objects] SET
	Bounds_X1 = (SELECT X1 FROM [MAX_BOUNDS]),
	Bounds_X2 = (SELECT X2 FROM [MAX_BOUNDS]),
	Bounds_Y1 = (SELECT Y1 FROM [MAX_BOUNDS]),
	Bounds_Y2 = (SELECT Y2 FROM [MAX_BOUNDS]),
	Bounds_Z1 = (SELECT Z1 FROM [MAX_BOUNDS]),
	Bounds_Z2 = (SELECT Z2 FROM [MAX_BOUNDS]),
	Bounds_T1 = CASE WHEN [Type_Id]=60 THEN (SELECT T1 FROM [MAX_BOUNDS]) ELSE Bounds_T1 END,
	Bounds_T2 = CASE WHEN [Type_Id]=60 THEN (SELECT T2 FROM [MAX_BOUNDS]) ELSE Bounds_T2 END
WHERE [Objects].Id = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetUpdateGeometryBoundsCommand()
		{
			// update bounds for geo object from its geometries

			// use min/max for X/Y/Z over geometries, use 0 if there are no geometries
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// The join to Objects with IsDeleted = 0 means a soft-deleted object finds no
			// geometries, so all six of its bounds become 0. The same happens to a live object
			// with no geometries. T bounds are not touched.
			command.CommandText =
@"WITH
[GEOBOUNDS] AS 
(
SELECT
	COALESCE(MIN([GEO].Bounds_X1),0) AS X1, COALESCE(MAX([GEO].Bounds_X2),0) AS X2,
	COALESCE(MIN([GEO].Bounds_Y1),0) AS Y1, COALESCE(MAX([GEO].Bounds_Y2),0) AS Y2,
	COALESCE(MIN([GEO].Bounds_Z1),0) AS Z1, COALESCE(MAX([GEO].Bounds_Z2),0) AS Z2
FROM  [Geometries] AS [GEO] 
    INNER JOIN [Objects] AS [OBJ] ON ([GEO].[Object_Id] = [OBJ].[Id] AND [OBJ].[IsDeleted] = 0)
WHERE [GEO].[Object_Id] = @p0
)
UPDATE OR FAIL [Objects] SET
	Bounds_X1 = (SELECT X1 FROM [GEOBOUNDS]),
	Bounds_X2 = (SELECT X2 FROM [GEOBOUNDS]),
	Bounds_Y1 = (SELECT Y1 FROM [GEOBOUNDS]),
	Bounds_Y2 = (SELECT Y2 FROM [GEOBOUNDS]),
	Bounds_Z1 = (SELECT Z1 FROM [GEOBOUNDS]),
	Bounds_Z2 = (SELECT Z2 FROM [GEOBOUNDS])
WHERE [Objects].Id = @p0;";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);

			return command;
		}

		protected override DbCommand GetUpdateStyleRuleCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// Rewrites all four fields of rule p0; the caller must pass the current values for any
			// field it does not mean to change.
			command.CommandText = "UPDATE [StyleRules] SET [Tag_Id]=@p1,[Order]=@p2,[Scope]=@p3,[Value]=@p4 WHERE [Id] = @p0";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Int64);
			AddParam(command, "p2", DbType.Int32);
			AddParam(command, "p3", DbType.Int64);
			AddParam(command, "p4", DbType.String);

			return command;
		}

		protected override DbCommand GetUpdateTrackLayoutCommand()
		{
			DbCommand command = m_connection.CreateCommand();
			command.CommandType = CommandType.Text;
			// p0 is the layout Id and p1 the new Data blob. A missing Id affects no rows.
			command.CommandText = "UPDATE [TrackLayouts] SET [Data] = @p1 WHERE [Id] = @p0";
			command.Prepare();

			AddParam(command, "p0", DbType.Int64);
			AddParam(command, "p1", DbType.Binary);

			return command;
		}

		private DbCommand GetLoadFeatureCommand(string table)
		{
			// Info_Id is p0 (Int32) and Object_Id is p1 (Int64), the reverse of the remove and set
			// helpers, where Object_Id comes first.
			string SQL = "SELECT Value FROM " + table + " WHERE ([Info_Id] = @p0 AND [Object_Id] = @p1);";
			return CreateDbCommand(SQL, DbType.Int32, DbType.Int64);
		}

		private DbCommand GetRemoveFeatureCommand(string table)
		{
			// Deletes one object's value for one info id from the given feature table: p0 is the
			// object and p1 the info id.
			string SQL = "DELETE FROM " + table + " WHERE [Object_Id] = @p0 AND [Info_Id] = @p1;";
			return CreateDbCommand(SQL, DbType.Int64, DbType.Int32);
		}

		private DbCommand GetSetFeatureCommand(string table, DbType valueDbType)
		{
			// Writes one value per object and info id. A row that conflicts on a unique key is
			// replaced, and valueDbType decides how the value is bound.
			string SQL = "INSERT OR REPLACE INTO " + table + " ([Object_Id],[Info_Id],[Value]) VALUES (@p0, @p1,@p2);";
			return CreateDbCommand(SQL, DbType.Int64, DbType.Int32, valueDbType);
		}

        /// <summary>
        /// Joins Meshes to Objects by Id and keeps only Type_Id 30. LIMIT 1 stops at the first
        /// match, so the result is one row or none, and no row means no such object exists.
        /// </summary>
        protected override DbCommand GetHasSegmentMeshCommand()
        {
			// This query is used to check whether there are any objects with SEGMENT_MESH type.
			
			string SQL = 
				"SELECT 1 " +
				"FROM Meshes m " +
				"JOIN Objects AS o ON m.Id=o.Id " +
				"WHERE (o.Type_Id=30) " +
				"LIMIT 1;";
            return CreateDbCommand(SQL);
        }
    }
    #endregion
}
