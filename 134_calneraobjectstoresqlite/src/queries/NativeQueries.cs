/*
 * Runs object-store queries against an SQLite database by building SQL text from a selection and
 * reading the result rows into object records. CountObjects and LoadObjects share a flag set from
 * GetQueryParts, which decides which filters appear; the command builder then appends SQL clauses
 * and declares @pN parameters, and the caller assigns the values in that same order. FindObjectIds
 * and FindFreeSpots instead gather condition objects and hand them to ObjectsQueryBuilder.
 * FindParents prepares one command and runs it once per id. CheckTags is shared by the paths that
 * accept tags: it resolves tag names to ids and may relax the tag mode.
 */
using calnera.objectstore.sqlite.database;
using Parts = calnera.objectstore.ObjectParts;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace calnera.objectstore.sqlite.queries
{
    /// <summary>
    /// Read side of the object store over one DbConnection, using the factory's command helpers for
    /// geometry, track layout, tag and object lookups.
    /// </summary>
    internal class NativeQueries : IQueryableObjectStore
    {
        /// <summary>
        /// Stores both dependencies as given; the connection is neither opened nor checked here, so
        /// it must be usable before any query method runs.
        /// </summary>
        public NativeQueries( IObjectStoreFactory factory, DbConnection connection )
        {
            m_factory = factory;
            m_connection = connection;
        }

        /// <summary>
        /// Builds a COUNT query that uses the same FROM, JOIN and WHERE logic as GetObjectsQuery,
        /// with the same parameter order. The two builders must be kept in step so that
        /// CountObjects and LoadObjects agree on which objects match.
        /// </summary>
        private DbCommand GetObjectsCountQuery( QueryParts queryParts, Selection selection, bool allFrames )
        {
            var tagIds = selection.TagIds;
            var tagMode = selection.TagMode;
            // May turn tag names into ids and downgrade AllTags to OrTags, so later steps use the
            // local tagIds and tagMode rather than the selection's own values.
            CheckTags( ref tagMode, ref tagIds, selection.TagNames, selection.ScopeId );

            //Beware!
            // The order recognition of BoundsXX, Scope and Tags conditions is expected in the sequential part of
            // the query where they need to introduce their params.
            // In addition to "params" the "bounds" distinguish "Z1,Z2", "XYZ", "T" the order is "ZXYT"

            DbCommand cmd = null;

            var paramTypes = new List<DbType>();
            cmd = m_connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            int cond = 0;

            var sb = new StringBuilder();

            // DISTINCT is needed because the OrTags join below yields one row per matching tag. An
            // object carrying two of the requested tags would otherwise be counted twice.
            sb.Append( "SELECT COUNT (DISTINCT o.Id) \n" );
            sb.Append( "FROM Objects as o \n" );

            // OrTags is an inner join restricted to the wanted tag ids, so an object is kept when
            // it has at least one of them. The ids are written into the SQL as invariant-culture
            // literals, not as parameters.
            if( queryParts.HasFlag( QueryParts.Tags ) && TagSelectionMode.OrTags == tagMode )
            {
                var tagsWhere = string.Join( ",", tagIds.Select( id => id.ToString( System.Globalization.CultureInfo.InvariantCulture ) ) );

                sb.Append( "JOIN Objects2Tags as o2t ON o.Id = o2t.Object_id AND o2t.Tag_Id IN (" );
                sb.Append( tagsWhere );
                sb.Append( ")\n" );
            }

            // The parent join is only added when there are parent ids to match. An empty, non-null
            // ParentIds means "objects with no parent" and is handled by a NOT EXISTS clause
            // further down.
            bool queryParentTable = queryParts.HasFlag( QueryParts.ParentIds ) && selection.ParentIds.Any();
            if( queryParentTable )
            {
                sb.Append( "LEFT JOIN Parent2Children as p2c ON o.Id=p2c.Child_Id \n" );
            }

            // Every optional condition before "o.IsDeleted = 0" ends in " AND " and every one
            // after it starts with "AND". The fixed IsDeleted clause therefore always completes
            // the WHERE, whatever subset of conditions is present.
            sb.Append( "WHERE \n" );

            // AllTags keeps objects whose distinct count of matching tags equals the number of
            // requested ids. For example, with ids 3,7 an object tagged 3 and 7 gives amount 2 and
            // matches, while one tagged only 3 gives 1 and is dropped.
            if( queryParts.HasFlag( QueryParts.Tags ) && TagSelectionMode.AllTags == tagMode )
            {
                var columns = string.Join( ",", tagIds.Select( id => id.ToString( System.Globalization.CultureInfo.InvariantCulture ) ) );

                sb.Append( "o.Id IN (" );
                sb.Append( "SELECT Object_Id " );
                sb.Append( "FROM(" );
                sb.Append( "SELECT Object_Id, COUNT(DISTINCT Tag_Id) as amount FROM Objects2Tags ot " );
                sb.Append( "WHERE ot.Tag_Id IN (" ); sb.Append( columns ); sb.Append( ") GROUP BY Object_Id HAVING amount =" ); sb.Append( tagIds.Length );
                sb.Append( ")) AND \n" );
            }
            if( queryParts.HasFlag( QueryParts.ScopeIntId ) )
            {
                // The cond counter names parameters @p0, @p1 and so on in the order they are
                // appended. The loop at the end creates parameters p0..pN in the same order from
                // paramTypes.
                sb.Append( "o.Scope_Id=@p" + ( cond++ ) + " AND \n" );
                paramTypes.Add( DbType.Int64 );
            }

            // Bounds conditions test interval overlap. The object's low edge is compared with the
            // selection's high value and its high edge with the selection's low value, which is
            // why CountObjects binds Z2 before Z1.
            int countBoundsConditions = 0;
            if( queryParts.HasFlag( QueryParts.BoundsZ ) )
            {
                sb.Append( "o.Bounds_Z1 <= @p" + ( cond++ ) + " AND o.Bounds_Z2 >= @p" + ( cond++ ) + " AND \n" );
                countBoundsConditions += 2;
            }
            if( queryParts.HasFlag( QueryParts.BoundsXY ) )
            {
                sb.Append( "o.Bounds_X1 <= @p" + ( cond++ ) + " AND o.Bounds_X2 >= @p" + ( cond++ ) + " AND \n" +
                    "o.Bounds_Y1 <= @p" + ( cond++ ) + " AND o.Bounds_Y2 >= @p" + ( cond++ ) + " AND \n" );
                countBoundsConditions += 4;
            }
            // With allFrames the time range is ignored, so this clause and its two parameters are
            // left out. The value binding in CountObjects and LoadObjects skips them under the
            // same test.
            if( queryParts.HasFlag( QueryParts.BoundsT ) && !allFrames )
            {
                sb.Append( "o.Bounds_T1 <= @p" + ( cond++ ) + " AND o.Bounds_T2 >= @p" + ( cond++ ) + " AND \n" );
                countBoundsConditions += 2;
            }

            // Bounds parameters are all Int32 and come after the single Int64 scope parameter.
            // This matches the order of the clauses above: scope, then Z, XY and T.
            for( int i = 0; i < countBoundsConditions; i++ )
            {
                paramTypes.Add( DbType.Int32 );
            }

            sb.Append( "o.IsDeleted = 0 \n" );

            if( queryParts.HasFlag( QueryParts.Type ) )
            {
                sb.Append( " AND o.Type_Id IN (" ); sb.Append( string.Join( ",", selection.ObjectTypes ) ); sb.Append( ") \n" );
            }
            if( queryParts.HasFlag( QueryParts.ObjectIds ) )
            {
                sb.Append( " AND o.Id IN (" ); sb.Append( string.Join( ",", selection.Ids ) ); sb.Append( ") \n" );
            }
            // The flag is set whenever ParentIds is non-null. A non-empty list filters on the
            // joined p2c table, and an empty list keeps only objects that appear as no one's
            // child.
            if( queryParts.HasFlag( QueryParts.ParentIds ) )
            {
                if( selection.ParentIds.Any() )
                {
                    sb.Append( " AND p2c.Parent_Id IN (" ); sb.Append( string.Join( ",", selection.ParentIds ) ); sb.Append( ") \n" );
                }
                else
                {
                    sb.Append( "AND (NOT EXISTS(SELECT 0 FROM Parent2Children WHERE Child_Id=o.Id))" );
                }
            }

            if( selection.RequireChildren )
            {
                sb.Append( "AND (EXISTS(SELECT 1 FROM [Parent2Children] as Q1 JOIN [Objects] as Q2 WHERE Q1.Parent_Id=o.Id AND Q1.Child_Id = Q2.Id AND Q2.IsDeleted = 0))" );
            }

            // This reads the selection's original mode, not the local tagMode. CheckTags only ever
            // changes AllTags into OrTags, so the NoTags case is the same either way.
            if( selection.TagMode == TagSelectionMode.NoTags )
            {
                sb.Append( "AND (NOT EXISTS(SELECT 0 FROM Objects2Tags WHERE Object_Id=o.Id))" );
            }

            sb.Append( "ORDER BY o.Id" );

            cmd.CommandText = sb.ToString();
            // Parameters are created after Prepare and carry no values yet. The caller fills them
            // by index in the order that paramTypes was built.
            cmd.Prepare();

            for( int i = 0; i < paramTypes.Count; ++i )
            {
                DbParameter param = cmd.CreateParameter();
                param.ParameterName = "p" + i;
                param.DbType = paramTypes[i];
                cmd.Parameters.Add( param );
            }

            return cmd;
        }

        /// <summary>
        /// Builds the row query for LoadObjects. Its WHERE logic mirrors GetObjectsCountQuery, but
        /// the select list depends on which ObjectParts are requested, and children are added as
        /// one extra row per child.
        /// </summary>
        private DbCommand GetObjectsQuery( QueryParts queryParts, Selection selection, bool allFrames )
        {
            var tagIds = selection.TagIds;
            var tagMode = selection.TagMode;
            CheckTags( ref tagMode, ref tagIds, selection.TagNames, selection.ScopeId );

            //Beware!
            // The order recognition of BoundsXX, Scope and Tags conditions is expected in the sequential part of
            // the query where they need to introduce their params.
            // In addition to "params" the "bounds" distinguish "Z1,Z2", "XYZ", "T" the order is "ZXYT"

            DbCommand cmd = null;

            var paramTypes = new List<DbType>();
            cmd = m_connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            int cond = 0;

            var sb = new StringBuilder();
            // The order of the select columns is a contract with LoadObjects. There idx2 walks the
            // same sequence: Id, Type_Id, then the optional Name, Color, eight bounds, Scope and
            // the child block.
            sb.Append( "SELECT o.Id, o.Type_Id \n" );
            if( Parts.Name == ( selection.Parts & Parts.Name ) )
            {
                sb.Append( ", o.Name \n" );
            }
            if( Parts.Color == ( selection.Parts & Parts.Color ) )
            {
                sb.Append( ", o.Color \n" );
            }
            if( Parts.Bounds == ( selection.Parts & Parts.Bounds ) )
            {
                sb.Append( ", o.Bounds_X1, o.Bounds_X2, o.Bounds_Y1, o.Bounds_Y2, o.Bounds_Z1, o.Bounds_Z2, o.Bounds_T1, o.Bounds_T2 \n" );
            }
            if( Parts.Scope == ( selection.Parts & Parts.Scope ) )
            {
                sb.Append( ", o.Scope_Id " );
            }
            if( Parts.Children == ( selection.Parts & Parts.Children ) )
            {
                // Child bounds are always selected with the child id and type, even when
                // Parts.Bounds is off. LoadObjects reads these ten columns unconditionally for
                // each child row.
                sb.Append( ", children.Id, children.Type_Id, children.Bounds_X1, children.Bounds_X2, children.Bounds_Y1, children.Bounds_Y2, children.Bounds_Z1, children.Bounds_Z2, children.Bounds_T1, children.Bounds_T2 \n" );
                if( Parts.Color == ( selection.Parts & Parts.Color ) )
                {
                    sb.Append( ", children.Color \n" );
                }
            }

            sb.Append( "FROM Objects as o \n" );

            if( queryParts.HasFlag( QueryParts.Tags ) && TagSelectionMode.OrTags == tagMode )
            {
                var tagsWhere = string.Join( ",", tagIds.Select( id => id.ToString( System.Globalization.CultureInfo.InvariantCulture ) ) );

                sb.Append( "JOIN Objects2Tags as o2t ON o.Id = o2t.Object_id AND o2t.Tag_Id IN (" );
                sb.Append( tagsWhere );
                sb.Append( ")\n" );
            }

            // The LEFT JOIN keeps parents that have no live children as a single row with NULL
            // child columns. A parent with three live children gives three rows that share the
            // same o.* values.
            bool queryChildrenTree = Parts.Children == ( selection.Parts & Parts.Children );
            if( queryChildrenTree )
            {
                sb.Append( "LEFT JOIN Parent2Children as p2cForFindingChildren ON o.Id=p2cForFindingChildren.Parent_Id " );
                sb.Append( "LEFT JOIN Objects as children ON (p2cForFindingChildren.Child_Id=children.Id AND children.IsDeleted=0) \n" );
            }

            bool queryParentTable = queryParts.HasFlag( QueryParts.ParentIds ) && selection.ParentIds.Any();
            if( queryParentTable )
            {
                sb.Append( "LEFT JOIN Parent2Children as p2c ON o.Id=p2c.Child_Id \n" );
            }

            sb.Append( "WHERE \n" );

            if( queryParts.HasFlag( QueryParts.Tags ) && TagSelectionMode.AllTags == tagMode )
            {
                var columns = string.Join( ",", tagIds.Select( id => id.ToString( System.Globalization.CultureInfo.InvariantCulture ) ) );

                sb.Append( "o.Id IN (" );
                sb.Append( "SELECT Object_Id " );
                sb.Append( "FROM(" );
                sb.Append( "SELECT Object_Id, COUNT(DISTINCT Tag_Id) as amount FROM Objects2Tags ot " );
                sb.Append( "WHERE ot.Tag_Id IN (" ); sb.Append( columns ); sb.Append( ") GROUP BY Object_Id HAVING amount =" ); sb.Append( tagIds.Length );
                sb.Append( ")) AND \n" );
            }
            if( queryParts.HasFlag( QueryParts.ScopeIntId ) )
            {
                sb.Append( "o.Scope_Id=@p" + ( cond++ ) + " AND \n" );
                paramTypes.Add( DbType.Int64 );
            }

            int countBoundsConditions = 0;
            if( queryParts.HasFlag( QueryParts.BoundsZ ) )
            {
                sb.Append( "o.Bounds_Z1 <= @p" + ( cond++ ) + " AND o.Bounds_Z2 >= @p" + ( cond++ ) + " AND \n" );
                countBoundsConditions += 2;
            }
            if( queryParts.HasFlag( QueryParts.BoundsXY ) )
            {
                sb.Append( "o.Bounds_X1 <= @p" + ( cond++ ) + " AND o.Bounds_X2 >= @p" + ( cond++ ) + " AND \n" +
                    "o.Bounds_Y1 <= @p" + ( cond++ ) + " AND o.Bounds_Y2 >= @p" + ( cond++ ) + " AND \n" );
                countBoundsConditions += 4;
            }
            if( queryParts.HasFlag( QueryParts.BoundsT ) && !allFrames )
            {
                sb.Append( "o.Bounds_T1 <= @p" + ( cond++ ) + " AND o.Bounds_T2 >= @p" + ( cond++ ) + " AND \n" );
                countBoundsConditions += 2;
            }

            for( int i = 0; i < countBoundsConditions; i++ )
            {
                paramTypes.Add( DbType.Int32 );
            }

            sb.Append( "o.IsDeleted = 0 \n" );

            if( queryParts.HasFlag( QueryParts.Type ) )
            {
                sb.Append( " AND o.Type_Id IN (" ); sb.Append( string.Join( ",", selection.ObjectTypes ) ); sb.Append( ") \n" );
            }
            if( queryParts.HasFlag( QueryParts.ObjectIds ) )
            {
                sb.Append( " AND o.Id IN (" ); sb.Append( string.Join( ",", selection.Ids ) ); sb.Append( ") \n" );
            }
            if( queryParts.HasFlag( QueryParts.ParentIds ) )
            {
                if( selection.ParentIds.Any() )
                {
                    sb.Append( " AND p2c.Parent_Id IN (" ); sb.Append( string.Join( ",", selection.ParentIds ) ); sb.Append( ") \n" );
                }
                else
                {
                    sb.Append( "AND (NOT EXISTS(SELECT 0 FROM Parent2Children WHERE Child_Id=o.Id))" );
                }
            }

            if( selection.RequireChildren )
            {
                sb.Append( "AND (EXISTS(SELECT 1 FROM [Parent2Children] as Q1 JOIN [Objects] as Q2 WHERE Q1.Parent_Id=o.Id AND Q1.Child_Id = Q2.Id AND Q2.IsDeleted = 0))" );
            }

            if( selection.TagMode == TagSelectionMode.NoTags )
            {
                sb.Append( "AND (NOT EXISTS(SELECT 0 FROM Objects2Tags WHERE Object_Id=o.Id))" );
            }

            // Ordering by o.Id keeps all rows of one object next to each other. LoadObjects relies
            // on this to group child rows under one parent.
            sb.Append( "ORDER BY o.Id" );

            cmd.CommandText = sb.ToString();
            cmd.Prepare();

            for( int i = 0; i < paramTypes.Count; ++i )
            {
                DbParameter param = cmd.CreateParameter();
                param.ParameterName = "p" + i;
                param.DbType = paramTypes[i];
                cmd.Parameters.Add( param );
            }

            return cmd;
        }

        /// <summary>
        /// Returns how many objects match, using the same flags and parameter binding as
        /// LoadObjects. The scalar COUNT comes back as a long and is narrowed to int.
        /// </summary>
        public int CountObjects( Selection selection, bool allFrames )
        {
            var keepParts = GetQueryParts( selection );
            var definedObjectTypes = ObjectTypes.GetAll();

            using var cmd = GetObjectsCountQuery( keepParts, selection, allFrames );

            // Values are bound by position, so the checks and their order here must match the
            // clause order in GetObjectsCountQuery: scope, Z high then low, X high and low, Y high
            // and low, T high and low.
            int idx = 0;
            if( keepParts.HasFlag( QueryParts.ScopeIntId ) )
            {
                cmd.Parameters[idx++].Value = selection.ScopeId.Value.Value;
            }
            if( keepParts.HasFlag( QueryParts.BoundsZ ) )
            {
                cmd.Parameters[idx++].Value = selection.Bounds.Z2.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.Z1.Value;
            }
            if( keepParts.HasFlag( QueryParts.BoundsXY ) )
            {
                cmd.Parameters[idx++].Value = selection.Bounds.X2.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.X1.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.Y2.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.Y1.Value;
            }
            if( keepParts.HasFlag( QueryParts.BoundsT ) && !allFrames )
            {
                cmd.Parameters[idx++].Value = selection.Bounds.T2.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.T1.Value;
            }

            var value = (long)cmd.ExecuteScalar();
            return (int)value;
        }

        /// <summary>
        /// Streams the matching objects lazily. The command, reader and helper commands stay open
        /// until enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<ObjectInfo> LoadObjects( Selection selection, bool allFrames )
        {
            var keepParts = GetQueryParts( selection );
            var definedObjectTypes = ObjectTypes.GetAll();

            using var cmd = GetObjectsQuery( keepParts, selection, allFrames );

            int idx = 0;
            // Binding mirrors CountObjects and must follow the parameter order declared in
            // GetObjectsQuery.
            if( keepParts.HasFlag( QueryParts.ScopeIntId ) )
            {
                cmd.Parameters[idx++].Value = selection.ScopeId.Value.Value;
            }
            if( keepParts.HasFlag( QueryParts.BoundsZ ) )
            {
                cmd.Parameters[idx++].Value = selection.Bounds.Z2.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.Z1.Value;
            }
            if( keepParts.HasFlag( QueryParts.BoundsXY ) )
            {
                cmd.Parameters[idx++].Value = selection.Bounds.X2.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.X1.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.Y2.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.Y1.Value;
            }
            if( keepParts.HasFlag( QueryParts.BoundsT ) && !allFrames )
            {
                cmd.Parameters[idx++].Value = selection.Bounds.T2.Value;
                cmd.Parameters[idx++].Value = selection.Bounds.T1.Value;
            }

            // A sentinel with Id -1 so that the first real row counts as a new object. While
            // currentChildren is null, nothing has been read yet and nothing is yielded.
            var rootObject = new ObjectInfo() { Id=-1 };
            List<ObjectInfo> currentChildren = null;

            using var cmd2 = m_factory.CreateCommands();
            using var reader = cmd.ExecuteReader();
            foreach( IDataRecord record in reader )
            {
                int idx2 = 0;

                // Rows whose object id is NULL are skipped before any column is read.
                if( record.IsDBNull( idx2 ) )
                {
                    continue;
                }

                long objectId = record.GetInt64( idx2++ );
                long typeId = record.GetInt64( idx2++ );
                // Rows whose type is not among ObjectTypes.GetAll() are skipped entirely, so those
                // objects are never yielded.
                if( System.Array.IndexOf( definedObjectTypes, (int)typeId ) == -1 )
                {
                    // SVSR-1345: File with custom types that prevents loading "await viewer.LoadModelFromSaveFile(reader)"
                    continue;
                }

                // A change of id means the previous object's rows are finished. It is yielded with
                // Children set to null when none were collected; then a fresh ObjectInfo is
                // started for the new id.
                if( objectId != rootObject.Id )
                {
                    if( currentChildren != null )
                    {
                        rootObject.Children = ( currentChildren.Count > 0 ? currentChildren : null );
                        yield return rootObject;
                    }

                    // An empty list was not handed to the yielded object, so it is reused. A list
                    // that holds children now belongs to that object and has to be replaced.
                    if( ( currentChildren == null ) || ( currentChildren.Count > 0 ) )
                    {
                        currentChildren = new List<ObjectInfo>();
                    }

                    rootObject = new ObjectInfo
                    {
                        Id = objectId,
                        TypeId = (byte)typeId
                    };
                    // Geometry is fetched once per object, on its first row, not on every child
                    // row.
                    if( Parts.Geometry == ( selection.Parts & Parts.Geometry ) )
                    {
                        rootObject.Geometries = cmd2.GetGeometry( objectId );
                    }
                }

                // These per-object columns repeat on every child row of the same object, so later
                // rows overwrite the fields with the same values. idx2 must still advance past
                // them to reach the child block.
                if( Parts.Name == ( selection.Parts & Parts.Name ) )
                {
                    rootObject.Name = record.IsDBNull( idx2 ) ? null : record.GetString( idx2 );
                    idx2++;
                }

                if( Parts.Color == ( selection.Parts & Parts.Color ) )
                {
                    rootObject.Color = (int)record.GetInt64( idx2++ );
                }

                if( Parts.Bounds == ( selection.Parts & Parts.Bounds ) )
                {
                    rootObject.Bounds = new ObjectBounds
                    {
                        X1 = (int)record.GetInt64( idx2++ ),
                        X2 = (int)record.GetInt64( idx2++ ),
                        Y1 = (int)record.GetInt64( idx2++ ),
                        Y2 = (int)record.GetInt64( idx2++ ),
                        Z1 = (int)record.GetInt64( idx2++ ),
                        Z2 = (int)record.GetInt64( idx2++ ),
                        T1 = (int)record.GetInt64( idx2++ ),
                        T2 = (int)record.GetInt64( idx2++ )
                    };
                }

                if( Parts.Scope == ( selection.Parts & Parts.Scope ) )
                {
                    rootObject.Scope = (int)record.GetInt64( idx2++ );
                }

                if( Parts.Children == ( selection.Parts & Parts.Children ) )
                {
                    // A NULL child id comes from the LEFT JOIN on a parent with no live child. The
                    // ten fixed child columns are skipped; the optional child Color column sits
                    // last, so no later read depends on skipping it.
                    if( record.IsDBNull( idx2 ) )
                    {
                        // No child
                        idx2 += 10; // for: Id, Type_Id, Bounds_XX (8)
                    }
                    else
                    {
                        long childId = record.GetInt64( idx2++ );
                        var child = new ObjectInfo { Id = childId };
                        child.TypeId = (byte)record.GetInt64( idx2++ );
                        child.Bounds = new ObjectBounds()
                        {
                            X1 = (int)record.GetInt64( idx2++ ),
                            X2 = (int)record.GetInt64( idx2++ ),
                            Y1 = (int)record.GetInt64( idx2++ ),
                            Y2 = (int)record.GetInt64( idx2++ ),
                            Z1 = (int)record.GetInt64( idx2++ ),
                            Z2 = (int)record.GetInt64( idx2++ ),
                            T1 = (int)record.GetInt64( idx2++ ),
                            T2 = (int)record.GetInt64( idx2++ )
                        };

                        if( Parts.Color == ( selection.Parts & Parts.Color ) )
                        {
                            child.Color = (int)record.GetInt64( idx2++ );
                        }

                        // Every child row of the current parent appends to the same list. The rows
                        // arrive grouped because of the ORDER BY o.Id in the query.
                        currentChildren.Add( child );
                    }
                }

                // Load track details for track objects
                if( ( Parts.TrackLayout == ( selection.Parts & Parts.TrackLayout ) ) && ( rootObject.TypeId == 40 ) )
                {
                    rootObject.TrackLayout = cmd2.GetTrackLayout( rootObject.Id );
                }
            }

            // The last object has no following id change to flush it, so it is yielded here with
            // the list as it stands. When no row passed the filters, currentChildren is still null
            // and nothing is yielded.
            if( currentChildren != null )
            {
                rootObject.Children = currentChildren;
                yield return rootObject;
            }
        }

        /// <summary>
        /// Returns one item per input id, in input order. Each item is the object for the first
        /// parent id that SQLite returns from the query below, or null when no parent matches or
        /// that object is not a ParentObject.
        /// </summary>
        public IEnumerable<ParentObject> FindParents( long[] objectIds, int parentType, string parentNameFilter, string[] parentTags )
        {
            using var cmdGetObject = m_factory.CreateCommands();

            var sb = new StringBuilder();
            sb.Append( "SELECT [Parent_Id] FROM [Parent2Children] JOIN [Objects] NOT INDEXED ON ([Parent2Children].[Parent_Id] = [Objects].[Id])" );
            sb.Append( " WHERE [Objects].[IsDeleted] = 0 AND [Parent2Children].[Child_Id] = @p0" );

            // Only type ids 30, 40 and 60 add a type filter; any other parentType leaves parents
            // of every type eligible.
            switch( parentType )
            {
                case 30:
                case 40:
                case 60:
                    sb.AppendFormat( " AND [Objects].[Type_Id] = {0} ", parentType );
                    break;
            }

            if( !string.IsNullOrEmpty( parentNameFilter ) )
            {
                // instr returns the 1-based position of @p1 inside Name and 0 when it is absent,
                // so "> 0" keeps parents whose name contains the filter text.
                sb.AppendFormat( " AND instr([Objects].[Name],@p1) > 0" );
            }

            if( parentTags != null && parentTags.Length > 0 )
            {
                // Tag names are resolved through the helper commands, and a parent qualifies when
                // it has at least one of the resulting tag ids.
                var tagIds = cmdGetObject.GetTagsForNames( parentTags ).Select( tag => tag.Id ).ToArray();
                var where = string.Join<long>( ",", tagIds );
                sb.AppendFormat( " AND EXISTS (SELECT 1 FROM [Objects2Tags] INDEXED BY [IdxObjects2Tags_By_Object] WHERE [Objects].[Id] = [Objects2Tags].[Object_Id] AND [Objects2Tags].[Tag_Id] IN ({0}))", where );
            }

            using var cmd = m_connection.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sb.ToString();
            cmd.Prepare();

            // p0 is always parameter 0 and p1, when present, is parameter 1. The loop below relies
            // on these indexes.
            AddParam( cmd, "p0", DbType.Int64 );
            if( !string.IsNullOrEmpty( parentNameFilter ) )
            {
                AddParam( cmd, "p1", DbType.String );
                cmd.Parameters[1].Value = parentNameFilter;
            }

            // The prepared command is reused for every id; only the value of p0 changes between
            // executions.
            foreach( var objectId in objectIds )
            {
                cmd.Parameters[0].Value = objectId;
                var result = cmd.ExecuteScalar() as long?;
                yield return result.HasValue ? cmdGetObject.GetObject( result.Value ) as ParentObject : null;
            }
        }

        /// <summary>
        /// Turns the filled-in parts of a selection into flags. Tag ids and tag names both set the
        /// single Tags flag. Bounds flags are only set when every coordinate of that group is
        /// non-null: for example, X1, X2 and Y1 without Y2 leave BoundsXY off.
        /// </summary>
        private static QueryParts GetQueryParts( Selection selection )
        {
            var keepParts = QueryParts.None;
            if( null != selection.ScopeId ) { keepParts |= QueryParts.ScopeIntId; }
            if( null != selection.TagIds && selection.TagIds.Length > 0 ) { keepParts |= QueryParts.Tags; }
            if( null != selection.TagNames && selection.TagNames.Length > 0 ) { keepParts |= QueryParts.Tags; }
            if( null != selection.ObjectTypes && selection.ObjectTypes.Length > 0 ) { keepParts |= QueryParts.Type; }
            var bounds = selection.Bounds;
            if( null != bounds )
            {
                if( null != bounds.T1 && null != bounds.T2 ) { keepParts |= QueryParts.BoundsT; }
                if( null != bounds.Z1 && null != bounds.Z2 ) { keepParts |= QueryParts.BoundsZ; }
                if( null != bounds.X1 && null != bounds.X2 && null != bounds.Y1 && null != bounds.Y2 ) { keepParts |= QueryParts.BoundsXY; }
            }
            if( null != selection.Ids && selection.Ids.Length > 0 ) { keepParts |= QueryParts.ObjectIds; }
            // Only null disables the parent filter; an empty collection still sets the flag and
            // selects parentless objects.
            if( null != selection.ParentIds ) { keepParts |= QueryParts.ParentIds; }

            return keepParts;
        }

        /// <summary>
        /// Checks the AllTags limit against the id count or, when ids are null, the name count.
        /// Then, if only names are given, it resolves them to ids, which requires a scope. Finally
        /// it downgrades AllTags to OrTags when there are no ids or just one.
        /// </summary>
        private void CheckTags( ref TagSelectionMode tagMode, ref long[] tagIds, string[] tagNames, ScopeID? scopeId )
        {
            if( TagSelectionMode.AllTags == tagMode )
            {
                var numberOfTags = tagIds?.Length ?? tagNames?.Length ?? 0;
                if( numberOfTags > Selection.AllTagsLimit )
                {
                    throw new System.ArgumentException( "Selection with AllTags is limited to 100 tags", "selection" );
                }
            }

            if( null == tagIds && null != tagNames )
            {
                if( scopeId == null )
                {
                    throw new System.ArgumentException( "Selection with TagNames requires ScopeId", "selection" );
                }
                // Map names to Ids
                tagIds = ResolveTagNames( tagNames, scopeId.Value ).ToArray();
            }
            if( TagSelectionMode.AllTags == tagMode && ( null == tagIds || tagIds.Length <= 1 ) )
            {
                // In case of AllTags and at most 1 Tag it is the same: return objects with any of the tags
                tagMode = TagSelectionMode.OrTags;
            }
        }

        /// <summary>
        /// Lazy: the helper command is created when the sequence is first enumerated, here by
        /// ToArray in CheckTags, and disposed once the loop completes.
        /// </summary>
        private IEnumerable<long> ResolveTagNames( System.Collections.Generic.IEnumerable<string> tagNames, ScopeID scopeId )
        {
            using var cmdGetTags = m_factory.CreateCommands();
            foreach( var tagName in tagNames )
            {
                yield return cmdGetTags.FindTag( tagName, scopeId ).GetValueOrDefault();
            }
        }

        /// <summary>
        /// Declares a parameter without a value. Callers set Value later by index.
        /// </summary>
        private static void AddParam( DbCommand cmd, string name, DbType type )
        {
            var param = cmd.CreateParameter();
            param.ParameterName = name;
            param.DbType = type;
            cmd.Parameters.Add( param );
        }

        /// <summary>
        /// Returns the ids of undeleted objects matching the selection. It works by stacking
        /// condition objects for ObjectsQueryBuilder instead of writing SQL by hand.
        /// </summary>
        public IEnumerable<long> FindObjectIds( FindObjectIdSelection selection )
        {
            var selectClause = new SelectClause( new[] { "Id" } );
            var conditions = new List<IQueryPart>( capacity: 1 )
            {
                new NotDeletedCondition()
            };

            if( selection.ScopeId.HasValue )
            {
                conditions.Add( new ScopeCondition( selection.ScopeId.Value ) );
            }
            if( selection.X1.HasValue && selection.X2.HasValue )
            {
                conditions.Add( new BoundsCondition( "X", selection.X1.Value, selection.X2.Value ) );
            }
            if( selection.Y1.HasValue && selection.Y2.HasValue )
            {
                conditions.Add( new BoundsCondition( "Y", selection.Y1.Value, selection.Y2.Value ) );
            }
            if( selection.Z1.HasValue && selection.Z2.HasValue )
            {
                conditions.Add( new BoundsCondition( "Z", selection.Z1.Value, selection.Z2.Value ) );
            }
            // A single time value becomes a range whose two ends are that value, so objects are
            // matched at that moment.
            if( selection.T.HasValue )
            {
                conditions.Add( new BoundsCondition( "T", selection.T.Value, selection.T.Value ) );
            }
            if( null != selection.ObjectTypes )
            {
                conditions.Add( new ObjectTypeCondition( selection.ObjectTypes ) );
            }
            if( null != selection.ParentIds )
            {
                if( selection.ParentIds.Any() )
                {
                    conditions.Add( new HasParentCondition( selection.ParentIds ) );
                }
                else
                {
                    conditions.Add( new HasNoParentsCondition() );
                }
            }
            if( selection.RequireChildren )
            {
                conditions.Add( new HasChildrenCondition() );
            }
            // With a scope, tag names are turned into ids through CheckTags, passing null ids so
            // that the names are resolved. Without a scope, the names are passed on as a
            // TagNamesCondition because CheckTags would reject them.
            if( null != selection.ScopeId )
            {
                long[] tagIds = null;
                var tagMode = selection.TagMode;
                CheckTags( ref tagMode, ref tagIds, selection.Tags, selection.ScopeId );

                if( TagIdsCondition.IsValid( tagMode, tagIds ) )
                {
                    conditions.Add( new TagIdsCondition( tagMode, tagIds ) );
                }
            }
            else
            {
                if( TagNamesCondition.IsValid( selection.TagMode, selection.Tags ) )
                {
                    conditions.Add( new TagNamesCondition( selection.TagMode, selection.Tags ) );
                }
            }

            using var cmd = ObjectsQueryBuilder.Build( m_connection, selectClause, conditions );
            using var reader = cmd.ExecuteReader();
            foreach( IDataRecord record in reader )
            {
                yield return record.GetInt64( 0 );
            }
        }

        /// <summary>
        /// Lists undeleted objects that match the NoTrackParentCondition, with name and bounds,
        /// filtered further by scope, types and tags. CheckTags runs first, so tag names without a
        /// scope throw an ArgumentException before any query is built.
        /// </summary>
        public IEnumerable<FreeSpot> FindFreeSpots( FindFreeSpotSelection selection )
        {
            long[] tagIds = null;
            var tagMode = selection.TagMode;
            CheckTags( ref tagMode, ref tagIds, selection.Tags, selection.ScopeId );

            // The reads below use fixed column indexes 0 to 9, which follow the order of this
            // array.
            var columns = new string[] { "Id", "Name", "Bounds_X1", "Bounds_X2", "Bounds_Y1", "Bounds_Y2", "Bounds_Z1", "Bounds_Z2", "Bounds_T1", "Bounds_T2" };
            var selectClause = new SelectClause( columns );
            var conditions = new List<IQueryPart>( capacity: 2 )
            {
                new NotDeletedCondition(),
                new NoTrackParentCondition(),
            };

            if( selection.ScopeId.HasValue )
            {
                conditions.Add( new ScopeCondition( selection.ScopeId.Value ) );
            }
            if( selection.ObjectTypes != null && selection.ObjectTypes.Length > 0 )
            {
                conditions.Add( new ObjectTypeCondition( selection.ObjectTypes ) );
            }
            if( TagIdsCondition.IsValid( tagMode, tagIds ) )
            {
                conditions.Add( new TagIdsCondition( tagMode, tagIds ) );
            }

            using var cmd = ObjectsQueryBuilder.Build( m_connection, selectClause, conditions );
            using var reader = cmd.ExecuteReader();
            foreach( IDataRecord record in reader )
            {
                yield return new FreeSpot
                {
                    Id = record.GetInt64( 0 ),
                    Name = record.GetStringOrNull( 1 ),
                    Bounds = new ObjectBounds
                    {
                        X1 = (int)record.GetInt64( 2 ),
                        X2 = (int)record.GetInt64( 3 ),
                        Y1 = (int)record.GetInt64( 4 ),
                        Y2 = (int)record.GetInt64( 5 ),
                        Z1 = (int)record.GetInt64( 6 ),
                        Z2 = (int)record.GetInt64( 7 ),
                        T1 = (int)record.GetInt64( 8 ),
                        T2 = (int)record.GetInt64( 9 ),
                    }
                };
            }
        }

        /// <summary>
        /// Flags choosing which filters the hand-built queries include. Bit 0 is not assigned to
        /// any member.
        /// </summary>
        [System.Flags]
        enum QueryParts : ulong
        {
            None = 0,

            ScopeIntId = (1UL << 1),
            Tags = (1UL << 2),
            Type = (1UL << 3),
            BoundsXY = (1UL << 4),
            BoundsZ = (1UL << 5),
            BoundsT = (1UL << 6),
            ObjectIds = (1UL << 7),
            ParentIds = (1UL << 8),
        }


        /// <summary>
        /// Used to create the helper command objects that each method disposes when it finishes.
        /// </summary>
        private readonly IObjectStoreFactory m_factory;
        /// <summary>
        /// Source of every DbCommand built in this class.
        /// </summary>
        private readonly System.Data.Common.DbConnection m_connection;
    }
}
