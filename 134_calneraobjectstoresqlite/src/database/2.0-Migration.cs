/*
 * Migrates an SQLite object store to version 2.0. Each row with Type_Id 40, read as a track, is
 * run through TrackValidator_For_2_0 and rewritten as one or more tracks, each with its own layout
 * data, bounds and a new geometry row. Execute opens one transaction and migrates live rows first,
 * recording for each track id the track and geometry ids of every part in a shared dictionary.
 * Only when the restore-point backup tables exist does it then migrate backed-up track rows,
 * reusing those ids so that live and backup rows refer to the same objects. Tracks that validate
 * to nothing are deleted. Per-row statements are prepared once per pass by the Get…Command methods
 * and filled by index through the Execute… helpers, and the version row is inserted last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace calnera.objectstore.sqlite.database
{
	/// <summary>
	/// Holds no fields: every command, reader and the id map are locals passed down from Execute,
	/// so nothing carries over between runs.
	/// </summary>
	class Migration_2_0 : IMigrationStep
	{
		/// <summary>
		/// Matches the version string that Execute inserts into [__calnera__] just before
		/// committing.
		/// </summary>
		public string Version { get { return "2.0"; } }
		public bool Required => true;

		/// <summary>
		/// Runs the whole step in one transaction, live tracks first, because their new track and
		/// geometry ids are needed when backed-up copies of the same tracks are migrated. If any
		/// statement throws, Commit is never reached and disposing the transaction rolls back every
		/// change, including dropped triggers and indexes, so the database stays at its previous
		/// version.
		/// </summary>
		public void Execute(DbConnection db)
		{
			using ( DbTransaction trans = db.BeginTransaction() )
			{
				// Maps an original track id to one entry per validated part, in part order:
				// element 0 describes the original track and its new geometry, element i the track
				// and geometry created for part i + 1. For example, track 7 split into three parts
				// gets an array of three entries, the first holding track id 7.
				var trackMigrationInfo = new Dictionary<long, Track_Migration_Info_2_0[]>();
				// Checked once because it steers both passes: without the backup table the live
				// pass skips all revision and restore point work and the backup pass is not run at
				// all.
				bool hasBackup = HasBackups(db);

				// migrate current, not backedup, objects
				MigrateCurrentObjects(db, trackMigrationInfo, hasBackup);

				// migrate backedup objects
				if ( hasBackup )
				{
					// Temporary index on Parent_Id, the column the backup pass looks children up
					// by for every track; it is dropped right after, so the schema left behind
					// keeps only its own indexes.
					db.ExecuteSqlCommand("CREATE INDEX RestorePoint_Backup_Parent2Children_Parent_Id_IDX ON RestorePoint_Backup_Parent2Children (Parent_Id);");
					MigrateBackedUpObjects(db, trackMigrationInfo);
					db.ExecuteSqlCommand("DROP INDEX RestorePoint_Backup_Parent2Children_Parent_Id_IDX;");
				}

				// update version
				db.ExecuteSqlCommand("INSERT INTO [__calnera__] ([Version]) VALUES ('2.0');");
				// Commits only after the version row is written, so the version and the migrated
				// data become visible together.
				trans.Commit();
			}
		}
		/// <summary>
		/// Looks the table up by name in sqlite_master; a count of zero means the database has no
		/// restore point backup tables.
		/// </summary>
		private bool HasBackups(DbConnection db)
		{
			long count = db.ExecuteScalar<long>("SELECT count(*) FROM sqlite_master WHERE type='table' AND name='RestorePoint_Backup_Objects';");
			return count != 0;
		}

		/// <summary>
		/// Drops a trigger only if sqlite_master lists it and reports whether it did, so the caller
		/// re-creates just the triggers that existed; an absent trigger gives false and no change.
		/// </summary>
		private bool DropTrigger(DbConnection db, string name)
		{
			long count = db.ExecuteScalar<long>("SELECT count(1) FROM sqlite_master WHERE type='trigger' AND name='" + name + "';");
			if ( count == 0 ) return false;

			db.ExecuteSqlCommand("DROP TRIGGER " + name + ";");
			return true;
		}

		#region current objects

		/// <summary>
		/// Rewrites every live track row. Each one is validated against its children's bounds, then
		/// either deleted or kept as part one with a new layout, new bounds and a new geometry;
		/// each further part is inserted as a new track that receives the original's tags and the
		/// children listed for that part. When hasBackup is set, revision and restore point rows
		/// are written for the new rows too, and the per-track ids end up in trackMigrationInfo for
		/// the backup pass.
		/// </summary>
		private void MigrateCurrentObjects(DbConnection db, Dictionary<long, Track_Migration_Info_2_0[]> trackMigrationInfo, bool hasBackup)
		{
			using ( DbCommand queryTracks = GetQueryTracksCommand(db) )
			{
				using ( DbCommand queryChildren = GetQueryChildrenCommand(db) )
				{
					using ( DbCommand queryLayout = GetQueryTrackLayoutCommand(db) )
					using ( DbCommand queryTags = GetQueryTagsCommand(db) )
					using ( DbCommand queryRevision = GetQueryTrackRevisionCommand(db) )
					using ( DbCommand queryRestorePoint = GetQueryTrackRestorePointCommand(db) )

					using ( DbCommand insertObject = GetInsertObjectCommand(db) )
					using ( DbCommand insertGeometry = GetInsertGeometryCommand(db) )
					using ( DbCommand insertLayout = GetInsertTrackLayoutCommand(db) )
					using ( DbCommand insertTag = GetInsertObjectTagCommand(db) )

					using ( DbCommand insertObjRevision = GetInsertObjectRevisionCommand(db) )
					using ( DbCommand insertBackupObject = GetInsertBackupObjectCommand(db) )
					using ( DbCommand insertObjAssociation = GetInsertAssociationObjectsCommand(db) )

					using ( DbCommand insertLayoutRevision = GetInsertTrackLayoutRevisionCommand(db) )
					using ( DbCommand insertBackupLayout = GetInsertBackupTrackLayoutCommand(db) )
					using ( DbCommand insertLayoutAssociation = GetInsertAssociationTrackLayoutCommand(db) )

					using ( DbCommand insertGeomRevision = GetInsertGeometryRevisionCommand(db) )
					using ( DbCommand insertBackupGeom = GetInsertBackupGeometryCommand(db) )
					using ( DbCommand insertGeomAssociation = GetInsertAssociationGeometryCommand(db) )

					using ( DbCommand updateBounds = GetUpdateBoundsCommand(db) )
					using ( DbCommand updateChild = GetUpdateChildCommand(db) )
					using ( DbCommand updateLayout = GetUpdateTrackLayoutCommand(db) )
					using ( DbCommand updateLayoutRevision = GetUpdateTrackLayoutRevisionCommand(db) )
					using ( DbCommand deleteTrack = GetDeleteTrackCommand(db) )
					{
						// Read fully into an array so the reader is closed before any of the
						// writes below run on the same connection.
						Track_For_2_0[] tracks = ExecuteTracksQuery(queryTracks).ToArray();
						// With no tracks nothing is changed; returning here also means no trigger
						// has been dropped yet, so none needs re-creating.
						if ( tracks.Length == 0 )
						{
							return;
						}

						// The trigger bodies re-created below copy OLD column values into the
						// backup tables, and the update triggers also delete revision rows, on
						// every UPDATE or DELETE of Objects and TrackLayouts. Dropping them first
						// keeps the migration's own updates and deletes from producing such backup
						// copies.
						bool droppedObjectsUpdate = DropTrigger(db, "TR_Objects_UPDATE");
						bool droppedObjectsDelete = DropTrigger(db, "TR_Objects_DELETE");
						bool droppedLayoutsDelete = DropTrigger(db, "TR_TrackLayouts_DELETE");
						bool droppedLayoutsUpdate = DropTrigger(db, "TR_TrackLayouts_UPDATE");

						foreach ( var track in tracks )
						{
							// Bounds of every child linked to this track in Parent2Children, keyed
							// by child id; a track without children yields an empty dictionary.
							IDictionary<long, ObjectBounds> childrenBounds = ExecuteChildrenQuery(queryChildren, track.Id);
							TrackLayout_For_2_0 layout = ExecuteTrackLayoutQuery(queryLayout, track.Id);
							// Each resulting part carries its own sections and connections,
							// GeometryBounds, CompleteTrackBounds and ChildrenIds. Zero parts
							// means the track is dropped, one part means it is only rewritten, and
							// more than one means it is split.
							TrackLayout_For_2_0[] splitLayouts = TrackValidator_For_2_0.Validate(layout, childrenBounds).ToArray();

							// if track is empty we just delete it
							if ( splitLayouts.Length == 0 )
							{
								// The delete command clears the track's child links in both
								// directions, its tags, its layout row and the object row itself;
								// no geometry or revision row is written for it.
								Execute(deleteTrack, track.Id);
								continue;
							}

							var trackMigInfo = new Track_Migration_Info_2_0[splitLayouts.Length];
							// -1 marks that no revision, or no restore point, was found; the
							// checks below use > -1, so both stay -1 when hasBackup is false.
							long trackRevision = -1;
							long trackRestorePoint = -1;
							if ( hasBackup )
							{
								// Only the first revision row is used; an empty result leaves
								// trackRevision at -1, which skips every revision write for this
								// track and its parts.
								long[] tmpArray = ExecuteQuery(queryRevision, track.Id).ToArray();
								if ( tmpArray.Length != 0 )
								{
									trackRevision = tmpArray[0];
									// The restore point comes from a backup row of this track with
									// the same revision and Backuped 0; without one, new parts get
									// revision rows but no backup rows.
									tmpArray = ExecuteQuery(queryRestorePoint, track.Id, trackRevision).ToArray();
									if ( tmpArray.Length != 0 )
									{
										trackRestorePoint = tmpArray[0];
									}
								}
							}

							// layout
							// update this track (first part) with layout information of first part of the splitted layout
							layout = splitLayouts.First();
							// The original row keeps its id, name, color and scope; only its
							// layout data and, two steps later, its bounds are replaced with those
							// of the first part.
							ExecuteTrackLayoutUpdate(updateLayout, track.Id, layout);

							// geometry
							// insert geometry with geometry bounds of first part of the splitted layout
							long geometryId = ExecuteInsertGeometry(insertGeometry, track.Id, layout.GeometryBounds);

							// update this track's bounds to complete track bounds of first part of the splitted layout
							ExecuteUpdateBounds(updateBounds, track.Id, layout.CompleteTrackBounds);


							// Part one's layout revision row is updated in place, while its
							// brand-new geometry gets a fresh revision row at the same revision.
							if ( trackRevision > -1 )
							{
								Execute(updateLayoutRevision, track.Id, trackRevision);

								Execute(insertGeomRevision, geometryId, trackRevision);
							}

							// Recorded here because the geometry id exists only now; the backup
							// pass reuses it for the backed-up copy of part one.
							trackMigInfo[0] = new Track_Migration_Info_2_0(track.Id, geometryId);

							// do split
							if ( splitLayouts.Length > 1 )
							{
								// get tags
								long[] tagIds = ExecuteQuery(queryTags, track.Id).ToArray();

								// Starts at 1 because part one was written onto the original
								// track. Names are numbered from 2: a track named Main split into
								// three parts keeps Main and adds Main Part 2 and Main Part 3, all
								// with the original color and scope.
								for ( int i = 1; i < splitLayouts.Length; i++ )
								{
									layout = splitLayouts[i];

									// track
									// create new track with complete track bounds
									long newTrackId = ExecuteInsertTrack(insertObject, $"{track.Name} Part {i + 1}", track.Color, track.ScopeId, layout.CompleteTrackBounds);

									// layout
									// update it with layout information from i-nth part of the splitted layout
									ExecuteTrackLayoutUpdate(insertLayout, newTrackId, layout);

									// tags
									// set child
									ExecuteSetTags(insertTag, newTrackId, tagIds);

									// geometry
									// insert with geometry bounds
									geometryId = ExecuteInsertGeometry(insertGeometry, newTrackId, layout.GeometryBounds);

									// children
									// reassign to new track id
									ExecuteUpdateChildren(updateChild, track.Id, newTrackId, layout.ChildrenIds);

									// Each new part gets revision rows for its object, layout and
									// geometry at the original track's revision, so it is recorded
									// the same way as part one.
									if ( trackRevision > -1 )
									{
										Execute(insertObjRevision, newTrackId, trackRevision);

										Execute(insertLayoutRevision, newTrackId, trackRevision);

										Execute(insertGeomRevision, geometryId, trackRevision);

										if ( trackRestorePoint > -1 )
										{
											// Writes placeholder backup rows with Backuped 0 and
											// no data, one each for object, layout and geometry,
											// all linked to the restore point found above. The
											// helpers null every data column when backuped is 0,
											// so the null name, bounds and layout arguments are
											// never read.
											long insertBackupObjId = ExecuteInsertBackupTrack(insertBackupObject, trackRevision, 0, newTrackId, null, 0, 0, null);
											Execute(insertObjAssociation, trackRestorePoint, insertBackupObjId);

											long insertBackupLayoutId = ExecuteInsertBackupedTrackLayout(insertBackupLayout, trackRevision, 0, newTrackId, null);
											Execute(insertLayoutAssociation, trackRestorePoint, insertBackupLayoutId);

											long insertBackupGeomId = ExecuteInsertBackupGeometry(insertBackupGeom, trackRevision, 0, geometryId, 0, null);
											Execute(insertGeomAssociation, trackRestorePoint, insertBackupGeomId);
										}
									}

									// Part i is stored at index i, the same index the backup pass
									// uses for that part.
									trackMigInfo[i] = new Track_Migration_Info_2_0(newTrackId, geometryId);
								}
							}

							// Only tracks that survive validation get an entry; deleted tracks are
							// absent, so the backup pass allocates fresh ids for them.
							trackMigrationInfo[track.Id] = trackMigInfo;
						}

						// Triggers are re-created only after every track is processed, and only
						// those DropTrigger removed, so a database that never had one does not
						// gain it here.
						if ( droppedObjectsUpdate )
						{
							// re-create trigger
							db.ExecuteSqlCommand("CREATE TRIGGER TR_Objects_UPDATE BEFORE UPDATE ON Objects BEGIN UPDATE[RestorePoint_Backup_Objects] SET[Backuped] = 1, [Name] = OLD.[Name], [Bounds_X1] = OLD.[Bounds_X1], [Bounds_X2] = OLD.[Bounds_X2], [Bounds_Y1] = OLD.[Bounds_Y1], [Bounds_Y2] = OLD.[Bounds_Y2], [Bounds_Z1] = OLD.[Bounds_Z1], [Bounds_Z2] = OLD.[Bounds_Z2], [Bounds_T1] = OLD.[Bounds_T1], [Bounds_T2] = OLD.[Bounds_T2], [Color] = OLD.[Color], [Scope_Id] = OLD.[Scope_Id], [Type_Id] = OLD.[Type_Id], [IsDeleted] = OLD.[IsDeleted] WHERE[Objects_Id] = OLD.[Id] AND[Backuped] = 0 AND EXISTS(SELECT 1 FROM[RestorePoint_Revision_Objects] AS r    JOIN[Objects] AS o ON r.[Id] = o.[Id]    JOIN[RestorePoint_Backup_Objects] AS b ON o.[Id] = b.[Objects_Id]   WHERE r.[Id] = OLD.[Id] AND r.[Revision] = b.[Revision]); DELETE FROM RestorePoint_Revision_Objects WHERE Id = OLD.[Id]; END;");
						}

						// Unlike the update trigger, this delete trigger's body leaves
						// RestorePoint_Revision_Objects untouched.
						if ( droppedObjectsDelete )
						{
							// re-create trigger
							db.ExecuteSqlCommand("CREATE TRIGGER TR_Objects_DELETE BEFORE DELETE ON Objects BEGIN UPDATE [RestorePoint_Backup_Objects] SET [Backuped]=1, [Name]=OLD.[Name] , [Bounds_X1]=OLD.[Bounds_X1] , [Bounds_X2]=OLD.[Bounds_X2] , [Bounds_Y1]=OLD.[Bounds_Y1] , [Bounds_Y2]=OLD.[Bounds_Y2] , [Bounds_Z1]=OLD.[Bounds_Z1] , [Bounds_Z2]=OLD.[Bounds_Z2] , [Bounds_T1]=OLD.[Bounds_T1] , [Bounds_T2]=OLD.[Bounds_T2] , [Color]=OLD.[Color] , [Scope_Id]=OLD.[Scope_Id] , [Type_Id]=OLD.[Type_Id] , [IsDeleted]=OLD.[IsDeleted] WHERE [Objects_Id]=OLD.[Id] AND [Backuped]=0 AND EXISTS   (SELECT 1 FROM [RestorePoint_Revision_Objects] AS r    JOIN [Objects] AS o ON r.[Id]=o.[Id]    JOIN [RestorePoint_Backup_Objects] AS b ON o.[Id]=b.[Objects_Id]   WHERE r.[Id]=OLD.[Id] AND r.[Revision]=b.[Revision]); END;");
						}

						// Like the object delete trigger, this body only copies OLD data and does
						// not delete revision rows.
						if ( droppedLayoutsDelete )
						{
							// re-create trigger
							db.ExecuteSqlCommand("CREATE TRIGGER TR_TrackLayouts_DELETE BEFORE DELETE ON TrackLayouts BEGIN UPDATE [RestorePoint_Backup_TrackLayouts] SET [Backuped]=1, [Data]=OLD.[Data] WHERE [TrackLayouts_Id]=OLD.[Id] AND [Backuped]=0 AND EXISTS   (SELECT 1 FROM [RestorePoint_Revision_TrackLayouts] AS r    JOIN [TrackLayouts] AS o ON r.[Id]=o.[Id]    JOIN [RestorePoint_Backup_TrackLayouts] AS b ON o.[Id]=b.[TrackLayouts_Id]   WHERE r.[Id]=OLD.[Id] AND r.[Revision]=b.[Revision]); END;");
						}

						// The layout update trigger also deletes the layout's
						// RestorePoint_Revision_TrackLayouts row after copying its data.
						if ( droppedLayoutsUpdate )
						{
							// re-create trigger
							db.ExecuteSqlCommand("CREATE TRIGGER TR_TrackLayouts_UPDATE BEFORE UPDATE ON TrackLayouts BEGIN UPDATE [RestorePoint_Backup_TrackLayouts] SET [Backuped]=1, [Data]=OLD.[Data] WHERE [TrackLayouts_Id]=OLD.[Id] AND [Backuped]=0 AND EXISTS   (SELECT 1 FROM [RestorePoint_Revision_TrackLayouts] AS r    JOIN [TrackLayouts] AS o ON r.[Id]=o.[Id]    JOIN [RestorePoint_Backup_TrackLayouts] AS b ON o.[Id]=b.[TrackLayouts_Id]   WHERE r.[Id]=OLD.[Id] AND r.[Revision]=b.[Revision]);DELETE FROM RestorePoint_Revision_TrackLayouts WHERE Id=OLD.[Id]; END;");
						}
					}
				}
			}
		}

		#endregion


		#region backedup objects

		/// <summary>
		/// Migrates backed-up track rows with Backuped 1 per restore point. Each backed-up track is
		/// validated against its children and layout as saved for its first restore point, then
		/// deleted or rewritten, and any extra parts are inserted as new backup rows linked to
		/// every restore point of the original. Ids of parts that also exist live come from
		/// trackMigrationInfo; others are allocated above the current maxima of live and backed-up
		/// ids.
		/// </summary>
		private void MigrateBackedUpObjects(DbConnection db, Dictionary<long, Track_Migration_Info_2_0[]> trackMigrationInfo)
		{
			using ( DbCommand queryBackupTracks = GetQueryBackupTracksCommand(db) )
			{
				using ( DbCommand queryRestorePoints = GetQueryBackupObjectRestorePointsCommand(db) )
				using ( DbCommand queryChildren = GetQueryBackupChildrenCommand(db) )
				using ( DbCommand queryBackupBounds = GetQueryBackupChildBoundsCommand(db) )
				using ( DbCommand queryBounds = GetQueryChildBoundsCommand(db) )
				{
					using ( DbCommand queryLayoutId = GetQueryBackupTrackLayoutIdCommand(db) )
					using ( DbCommand queryLayoutRestorePoints = GetQueryBackupTrackLayoutRestorePointsCommand(db) )
					using ( DbCommand queryBackupLayout = GetQueryBackupTrackLayoutCommand(db) )
					using ( DbCommand queryLayout = GetQueryTrackLayoutCommand(db) )
					using ( DbCommand queryBackupTags = GetQueryBackupTagsCommand(db) )

					using ( DbCommand insertBackupObject = GetInsertBackupObjectCommand(db) )
					using ( DbCommand insertObjectAssociation = GetInsertAssociationObjectsCommand(db) )
					using ( DbCommand insertBackupGeom = GetInsertBackupGeometryCommand(db) )
					using ( DbCommand insertGeomAssociation = GetInsertAssociationGeometryCommand(db) )
					using ( DbCommand insertBackupLayout = GetInsertBackupTrackLayoutCommand(db) )
					using ( DbCommand insertLayoutAssociation = GetInsertAssociationTrackLayoutCommand(db) )
					using ( DbCommand insertBackupTag = GetInsertBackupTagCommand(db) )

					using ( DbCommand updateBounds = GetUpdateBackupBoundsCommand(db) )
					using ( DbCommand updateChild = GetUpdateBackupChildCommand(db) )
					using ( DbCommand updateLayout = GetUpdateBackupTrackLayoutCommand(db) )

					using ( DbCommand deleteTrack = GetDeleteBackupTrackCommand(db) )
					using ( DbCommand deleteRestorePoint = GetDeleteBackupTrackRestorePointCommand(db) )
					using ( DbCommand deleteLayout = GetDeleteBackupTrackLayoutCommand(db) )
					using ( DbCommand deleteLayoutRestorePoint = GetDeleteBackupTrackLayoutRestorePointCommand(db) )
					{
						// Only rows with Backuped 1 are read; placeholder rows with Backuped 0 are
						// left as they are.
						Track_For_2_0[] tracks = ExecuteBackupTracksQuery(queryBackupTracks).ToArray();
						if ( tracks.Length == 0 )
						{
							return;
						}

						// The backup layout index is dropped before any backup layout row is
						// inserted or changed. At the end it is re-created as a unique index on
						// (TrackLayouts_Id, Revision); if the migrated rows then hold duplicates,
						// that CREATE throws and the whole transaction rolls back.
						db.ExecuteSqlCommand("DROP INDEX IDX_RestorePoint_Backup_TrackLayouts;");
						// Next free geometry id, above both live geometries and ids already used
						// by backed-up geometries, post-incremented at each use. For example, with
						// live ids up to 10 and backed-up ids up to 14 the first allocated id is
						// 15; with both tables empty COALESCE yields 0 and allocation starts at 1.
						long maxLayoutId = 1 + Math.Max(db.ExecuteScalar<long>("SELECT COALESCE(max(Id),0) FROM Geometries;"), db.ExecuteScalar<long>("SELECT COALESCE(max(Geometries_Id),0) FROM RestorePoint_Backup_Geometries;"));
						// Same scheme for object ids, so a part that exists only in backups never
						// takes the id of a live object or of another backed-up one.
						long maxTrackId = 1 + Math.Max(db.ExecuteScalar<long>("SELECT COALESCE(max(Id),0) FROM Objects;"), db.ExecuteScalar<long>("SELECT COALESCE(max(Objects_Id),0) FROM RestorePoint_Backup_Objects;"));

						// first, read restore points where backuped track belong to
						foreach ( Track_For_2_0 track in tracks )
						{
							// Restore point ids come back in ascending order, so element 0 is each
							// track's earliest restore point; every backed-up track must have at
							// least one, since element 0 is read below.
							track.RestorePointIds = ExecuteQuery(queryRestorePoints, track.BackupId).ToArray();
						}

						// then order by first restorepoint id, to make resulting database similar to original
						tracks = tracks.OrderBy(track => track.RestorePointIds[0]).ToArray();

						foreach ( var track in tracks )
						{
							// Children, layout and tags are all read as they were at this earliest
							// restore point, and the result is written for every restore point of
							// the track.
							long restorePointId = track.RestorePointIds[0];
							// Bounds come from backed-up child rows where saved, otherwise from
							// the live object; see ExecuteBackupChildrenQuery.
							IDictionary<long, ObjectBounds> childrenBounds = ExecuteBackupChildrenQuery(queryChildren, queryBackupBounds, queryBounds, track.Id);
							// The returned layout also carries the layout backup row's BackupId
							// and restore point ids, which decide below whether that row is
							// rewritten or split off.
							TrackLayout_For_2_0 layout = ExecuteBackupTrackLayoutQuery(queryLayoutId, queryLayoutRestorePoints, queryBackupLayout, queryLayout, track.Id, restorePointId);
							TrackLayout_For_2_0[] splitLayouts = TrackValidator_For_2_0.Validate(layout, childrenBounds).ToArray();

							// for empty, invalid tracks just delete them
							if ( splitLayouts.Length == 0 )
							{
								// For each restore point, removes the track's backed-up child
								// links and tags and detaches its layout row from that restore
								// point.
								foreach ( long id in track.RestorePointIds )
								{
									Execute(deleteRestorePoint, id, track.Id);
									Execute(deleteLayoutRestorePoint, id, layout.BackupId);
								}

								// The layout row is deleted only when it belongs to as many
								// restore points as the track. For example, with the track in
								// restore points 3 and 5 and its layout linked to 3 and 5, both
								// links go and the row is deleted; if the layout is also linked to
								// 7, the row stays for 7.
								if ( track.RestorePointIds.Length == layout.RestorePointIds.Length )
								{
									Execute(deleteLayout, layout.BackupId);
								}

								// Last, the backed-up object row and its restore point
								// associations are removed, by BackupId rather than object id.
								Execute(deleteTrack, track.BackupId);
								continue;
							}

							Track_Migration_Info_2_0[] trackMigInfo;
							// Reuses the ids the live pass gave this track's parts, so each
							// backed-up part points at the same object and geometry ids as its
							// live counterpart; tracks absent from the map start with an all-null
							// array.
							if ( !trackMigrationInfo.TryGetValue(track.Id, out trackMigInfo) )
							{
								trackMigInfo = new Track_Migration_Info_2_0[splitLayouts.Length];
							}
							else if ( trackMigInfo.Length <= splitLayouts.Length )
							{
								// A stored array no longer than the new split is copied into one
								// of the split's length, so indexes the live pass did not fill
								// stay null and get new ids below. For example, two live parts and
								// three backed-up parts give a three-slot array with slot 2 empty.
								var tmp = new Track_Migration_Info_2_0[splitLayouts.Length];
								for ( int i = 0; i < trackMigInfo.Length; i++ )
								{
									tmp[i] = trackMigInfo[i];
								}
								trackMigInfo = tmp;
							}

							// take first part of the splitted layout and update it
							TrackLayout_For_2_0 backupLayout = layout;
							// backupLayout keeps the BackupId and restore point ids of the
							// original layout row, while layout moves on to the validated parts.
							layout = splitLayouts.First();

							// update or split track layout
							if ( backupLayout.RestorePointIds.Length == track.RestorePointIds.Length )
							{
								// Same restore point count: the existing layout row is rewritten
								// in place with part one's data and the track's revision.
								ExecuteBackupTrackLayoutUpdate(updateLayout, track.Revision, backupLayout.BackupId, layout);
							}
							else
							{
								// Different count: part one's layout goes into a new Backuped 1
								// row at the track's revision. For each of the track's restore
								// points the link then moves from the old row to the new one,
								// leaving the old row with its remaining restore points.
								long insertBackupLayoutId = ExecuteInsertBackupedTrackLayout(insertBackupLayout, track.Revision, 1, track.Id, layout);
								foreach ( long id in track.RestorePointIds )
								{
									Execute(insertLayoutAssociation, id, insertBackupLayoutId);
									Execute(deleteLayoutRestorePoint, id, backupLayout.BackupId);
								}
							}

							// create backup geometry
							long geomId = trackMigInfo[0] != null ? trackMigInfo[0].GeometryId : maxLayoutId++;
							// The geometry id is part one's live geometry if the live pass
							// recorded one, else the next free id; a new Backuped 1 geometry row
							// is written for it and linked to each of the track's restore points.
							long insertBackupGeomId = ExecuteInsertBackupGeometry(insertBackupGeom, track.Revision, 1, geomId, track.Id, layout.GeometryBounds);
							foreach ( long id in track.RestorePointIds )
							{
								Execute(insertGeomAssociation, id, insertBackupGeomId);
							}

							// update track's bounds to complete track bounds of first part of the splitted layout
							ExecuteUpdateBounds(updateBounds, track.BackupId, layout.CompleteTrackBounds);

							// Slot 0 is filled only when it was empty, so ids taken from the live
							// pass are never overwritten.
							if ( trackMigInfo[0] == null )
							{
								trackMigInfo[0] = new Track_Migration_Info_2_0(track.Id, geomId);
							}

							// do split
							if ( splitLayouts.Length > 1 )
							{
								// get tags
								long[] tagIds = ExecuteQuery(queryBackupTags, track.Id, restorePointId).ToArray();

								// Names follow the live pass: part i + 1 is called the track's
								// name plus Part i + 1, so a backed-up track Main split into two
								// adds Main Part 2.
								for ( int i = 1; i < splitLayouts.Length; i++ )
								{
									layout = splitLayouts[i];

									// Each extra part takes the live pass's track and geometry ids
									// for the same index when present, else fresh ids from
									// maxTrackId and maxLayoutId. Its object, layout and geometry
									// rows are then inserted with Backuped 1 at the original
									// track's revision.
									long newTrackId = trackMigInfo[i] != null ? trackMigInfo[i].TrackId : maxTrackId++;
									geomId = trackMigInfo[i] != null ? trackMigInfo[i].GeometryId : maxLayoutId++;

									// insert new track with complete track bounds
									long insertTrackId = ExecuteInsertBackupTrack(insertBackupObject, track.Revision, 1, newTrackId, $"{track.Name} Part {i + 1}", track.Color, track.ScopeId, layout.CompleteTrackBounds);

									// update it with layout information from i-nth part of the splitted layout
									long insertLayoutId = ExecuteInsertBackupedTrackLayout(insertBackupLayout, track.Revision, 1, newTrackId, layout);

									// create backup geometry
									insertBackupGeomId = ExecuteInsertBackupGeometry(insertBackupGeom, track.Revision, 1, geomId, newTrackId, layout.GeometryBounds);

									// tags
									// set child
									foreach ( long id in track.RestorePointIds )
									{
										// One new object, layout and geometry backup row serves
										// all restore points: each restore point gets a link to
										// each of them, plus its own copy of the tag rows and the
										// reassignment of this part's children.
										Execute(insertObjectAssociation, id, insertTrackId);
										Execute(insertLayoutAssociation, id, insertLayoutId);
										Execute(insertGeomAssociation, id, insertBackupGeomId);

										// The tags are the ones saved for the track at its first
										// restore point, copied onto the new part for every
										// restore point.
										ExecuteSetBackupTags(insertBackupTag, id, newTrackId, tagIds);

										// Moves each listed child of this part from the original
										// track to the new one, only within this restore point's
										// backed-up links.
										ExecuteUpdateBackupChildren(updateChild, id, track.Id, newTrackId, layout.ChildrenIds);
									}

									// As for slot 0, only empty slots are filled.
									if ( trackMigInfo[i] == null )
									{
										trackMigInfo[i] = new Track_Migration_Info_2_0(newTrackId, geomId);
									}
								}
							}
						}

						// Reached only after the loop; the early return above happens before the
						// index was dropped.
						db.ExecuteSqlCommand("CREATE UNIQUE INDEX IDX_RestorePoint_Backup_TrackLayouts ON RestorePoint_Backup_TrackLayouts(TrackLayouts_Id, Revision);");
					}
				}
			}
		}

		#endregion


		#region command creation

		#region queries

		/// <summary>
		/// Selects every live object with Type_Id 40, the rows this migration treats as tracks;
		/// column order matches the reads in ExecuteTracksQuery.
		/// </summary>
		private DbCommand GetQueryTracksCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "SELECT [Id], [Name], [Color], [Scope_Id] FROM [Objects] WHERE [Objects].[Type_Id] = 40";

			cmd.Prepare();
			return cmd;
		}

		/// <summary>
		/// Column 0 is the backup row's own id and column 1 the object id it backs up, as
		/// ExecuteBackupTracksQuery expects.
		/// </summary>
		private DbCommand GetQueryBackupTracksCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "SELECT [BackupId], [Objects_Id], [Name], [Color], [Scope_Id], [Revision] FROM [RestorePoint_Backup_Objects] WHERE ([Type_Id] = 40 AND [Backuped] = 1)";

			cmd.Prepare();
			return cmd;
		}

		/// <summary>
		/// Ordered by restore point id so the caller can treat element 0 as the earliest one.
		/// </summary>
		private DbCommand GetQueryBackupObjectRestorePointsCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "SELECT [RestorePointId] FROM [RestorePoint_Associations_Objects] WHERE [BackupId] = @p0 ORDER BY [RestorePointId]";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);

			return cmd;
		}


		/// <summary>
		/// Joins each child link of a parent with the child's live bounds; columns 1 to 8 are read
		/// as X1, X2, Y1, Y2, Z1, Z2, T1, T2.
		/// </summary>
		private DbCommand GetQueryChildrenCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = @"
SELECT [P2C].Child_Id, [OBJ].Bounds_X1, [OBJ].Bounds_X2, [OBJ].Bounds_Y1, [OBJ].Bounds_Y2, [OBJ].Bounds_Z1, [OBJ].Bounds_Z2, [OBJ].Bounds_T1, [OBJ].Bounds_T2
FROM [Parent2Children] AS [P2C] INNER JOIN [Objects] AS [OBJ] ON [P2C].[Child_Id] = [OBJ].[Id]
WHERE [P2C].[Parent_Id] = @p0";
			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Child ids of one parent within one restore point.
		/// </summary>
		private DbCommand GetQueryBackupChildrenCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "SELECT Child_Id FROM [RestorePoint_Backup_Parent2Children] WHERE ([Parent_Id] = @p0 AND [RestorePointId] = @p1)";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Joins backed-up child rows to their links under the given parent and to their restore
		/// point associations. The restore point is not restricted, so one child can appear once
		/// per restore point, and null bounds in column 2 send the child to the live lookup.
		/// </summary>
		private DbCommand GetQueryBackupChildBoundsCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = @"
SELECT [RP2C].Child_Id, [RPA].RestorePointId, [OBJ].Bounds_X1, [OBJ].Bounds_X2, [OBJ].Bounds_Y1, [OBJ].Bounds_Y2, [OBJ].Bounds_Z1, [OBJ].Bounds_Z2, [OBJ].Bounds_T1, [OBJ].Bounds_T2
FROM [RestorePoint_Backup_Objects] AS [OBJ]
INNER JOIN [RestorePoint_Backup_Parent2Children] AS [RP2C] ON [OBJ].Objects_Id = [RP2C].Child_Id
INNER JOIN [RestorePoint_Associations_Objects] AS [RPA] ON [OBJ].BackupId = [RPA].BackupId
WHERE ([RP2C].Parent_Id = @p0)";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			return cmd;
		}

		/// <summary>
		/// Live bounds of one object, used when a backed-up child row has no saved bounds.
		/// </summary>
		private DbCommand GetQueryChildBoundsCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = @"SELECT Bounds_X1, Bounds_X2, Bounds_Y1, Bounds_Y2, Bounds_Z1, Bounds_Z2, Bounds_T1, Bounds_T2 FROM [Objects] WHERE Id = @p0";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			return cmd;
		}

		/// <summary>
		/// Live layout blob of one track, looked up by the track's own id.
		/// </summary>
		private DbCommand GetQueryTrackLayoutCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "SELECT [Data] FROM [TrackLayouts] WHERE [Id] = @p0;";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// BackupId of the layout backup row linked to the given track and restore point, whatever
		/// its Backuped flag.
		/// </summary>
		private DbCommand GetQueryBackupTrackLayoutIdCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = @"
SELECT [LAY].BackupId
FROM [RestorePoint_Backup_TrackLayouts] AS [LAY]
INNER JOIN [RestorePoint_Associations_TrackLayouts] AS [RPA] ON [LAY].BackupId = [RPA].BackupId
WHERE ([LAY].TrackLayouts_Id = @p0 AND [RPA].RestorePointId = @p1)";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Saved layout data for the track at that restore point, only from rows with Backuped 1;
		/// when none matches, the caller falls back to the live layout.
		/// </summary>
		private DbCommand GetQueryBackupTrackLayoutCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = @"
SELECT [LAY].Data
FROM [RestorePoint_Backup_TrackLayouts] AS [LAY]
INNER JOIN [RestorePoint_Associations_TrackLayouts] AS [RPA] ON [LAY].BackupId = [RPA].BackupId
WHERE ([LAY].TrackLayouts_Id = @p0 AND [RPA].RestorePointId = @p1 AND [LAY].Backuped = 1)
ORDER BY [RPA].RestorePointId";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// All restore points a layout backup row belongs to, ascending; their count is compared
		/// with the track's restore point count.
		/// </summary>
		private DbCommand GetQueryBackupTrackLayoutRestorePointsCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "SELECT [RestorePointId] FROM [RestorePoint_Associations_TrackLayouts] WHERE [BackupId] = @p0 ORDER BY [RestorePointId]";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Tag ids of one live object, copied onto each new part in the live pass.
		/// </summary>
		private DbCommand GetQueryTagsCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "SELECT [Tag_Id] FROM [Objects2Tags] WHERE ([Object_Id] = @p0);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Tag ids saved for one object at one restore point.
		/// </summary>
		private DbCommand GetQueryBackupTagsCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "SELECT [Tag_Id] FROM [RestorePoint_Backup_Objects2Tags] WHERE ([Object_Id] = @p0 AND RestorePointId = @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Revision recorded for a live object; the live pass uses only the first row.
		/// </summary>
		private DbCommand GetQueryTrackRevisionCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "SELECT [Revision] FROM [RestorePoint_Revision_Objects] WHERE ([Id] = @p0);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Restore points of this object's Backuped 0 backup row at the given revision; the live
		/// pass uses the first one for its placeholder rows.
		/// </summary>
		private DbCommand GetQueryTrackRestorePointCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = @"
SELECT [RPA].RestorePointId
FROM [RestorePoint_Backup_Objects] AS [OBJ]
INNER JOIN [RestorePoint_Associations_Objects] AS [RPA] ON [OBJ].BackupId = [RPA].BackupId
WHERE ([OBJ].Objects_Id = @p0 AND [OBJ].Revision = @p1 AND [OBJ].Backuped = 0);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		#endregion

		#region insert

		/// <summary>
		/// Inserts a live object with IsDeleted fixed to 0 and returns the new rowid through the
		/// trailing SELECT last_insert_rowid(), which ExecuteScalar reads.
		/// </summary>
		private DbCommand GetInsertObjectCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [Objects]([Name], [Bounds_X1], [Bounds_X2], [Bounds_Y1], [Bounds_Y2], [Bounds_Z1], [Bounds_Z2], [Bounds_T1], [Bounds_T2], [Color], [Scope_Id], [Type_Id], [IsDeleted]) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, 0); SELECT last_insert_rowid();";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.String);
			AddParam(cmd, "p1", DbType.Int32);
			AddParam(cmd, "p2", DbType.Int32);
			AddParam(cmd, "p3", DbType.Int32);
			AddParam(cmd, "p4", DbType.Int32);
			AddParam(cmd, "p5", DbType.Int32);
			AddParam(cmd, "p6", DbType.Int32);
			AddParam(cmd, "p7", DbType.Int32);
			AddParam(cmd, "p8", DbType.Int32);
			AddParam(cmd, "p9", DbType.Int32);
			AddParam(cmd, "p10", DbType.Int64);
			AddParam(cmd, "p11", DbType.Byte);

			return cmd;
		}

		/// <summary>
		/// Parameter indexes follow the column list: 0 revision, 1 Backuped flag, 2 object id, and
		/// 3 to 14 the saved data that ExecuteInsertBackupTrack nulls for placeholders.
		/// </summary>
		private DbCommand GetInsertBackupObjectCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Backup_Objects]([Revision], [Backuped], [Objects_Id], [Name], [Bounds_X1], [Bounds_X2], [Bounds_Y1], [Bounds_Y2], [Bounds_Z1], [Bounds_Z2], [Bounds_T1], [Bounds_T2], [Color], [Scope_Id], [Type_Id], [IsDeleted]) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, 0); SELECT last_insert_rowid();";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int32);
			AddParam(cmd, "p2", DbType.Int64);
			AddParam(cmd, "p3", DbType.String);
			AddParam(cmd, "p4", DbType.Int32);
			AddParam(cmd, "p5", DbType.Int32);
			AddParam(cmd, "p6", DbType.Int32);
			AddParam(cmd, "p7", DbType.Int32);
			AddParam(cmd, "p8", DbType.Int32);
			AddParam(cmd, "p9", DbType.Int32);
			AddParam(cmd, "p10", DbType.Int32);
			AddParam(cmd, "p11", DbType.Int32);
			AddParam(cmd, "p12", DbType.Int32);
			AddParam(cmd, "p13", DbType.Int64);
			AddParam(cmd, "p14", DbType.Byte);

			return cmd;
		}

		/// <summary>
		/// Links a restore point to an object backup row by BackupId.
		/// </summary>
		private DbCommand GetInsertAssociationObjectsCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Associations_Objects]([RestorePointId], [BackupId]) Values(@p0, @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}


		/// <summary>
		/// Geometry rows store no T bounds; the only caller leaves Data null.
		/// </summary>
		private DbCommand GetInsertGeometryCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [Geometries]([Bounds_X1], [Bounds_X2], [Bounds_Y1], [Bounds_Y2], [Bounds_Z1], [Bounds_Z2], [Data], [Object_Id], [Type_Id]) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8); SELECT last_insert_rowid();";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int32);
			AddParam(cmd, "p1", DbType.Int32);
			AddParam(cmd, "p2", DbType.Int32);
			AddParam(cmd, "p3", DbType.Int32);
			AddParam(cmd, "p4", DbType.Int32);
			AddParam(cmd, "p5", DbType.Int32);
			AddParam(cmd, "p6", DbType.Binary);
			AddParam(cmd, "p7", DbType.Int64);
			AddParam(cmd, "p8", DbType.Byte);

			return cmd;
		}

		/// <summary>
		/// Same layout as the object backup insert: revision, Backuped flag and geometry id first,
		/// then the data columns that are nulled for placeholders.
		/// </summary>
		private DbCommand GetInsertBackupGeometryCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Backup_Geometries]([Revision], [Backuped], [Geometries_Id], [Bounds_X1], [Bounds_X2], [Bounds_Y1], [Bounds_Y2], [Bounds_Z1], [Bounds_Z2], [Data], [Object_Id], [Type_Id]) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11); SELECT last_insert_rowid();";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int32);
			AddParam(cmd, "p2", DbType.Int64);
			AddParam(cmd, "p3", DbType.Int32);
			AddParam(cmd, "p4", DbType.Int32);
			AddParam(cmd, "p5", DbType.Int32);
			AddParam(cmd, "p6", DbType.Int32);
			AddParam(cmd, "p7", DbType.Int32);
			AddParam(cmd, "p8", DbType.Int32);
			AddParam(cmd, "p9", DbType.Binary);
			AddParam(cmd, "p10", DbType.Int64);
			AddParam(cmd, "p11", DbType.Byte);

			return cmd;
		}

		/// <summary>
		/// Links a restore point to a geometry backup row by BackupId.
		/// </summary>
		private DbCommand GetInsertAssociationGeometryCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Associations_Geometries]([RestorePointId], [BackupId]) Values(@p0, @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}


		/// <summary>
		/// Supplies the Id explicitly so the layout row takes the new track's id;
		/// ExecuteTrackLayoutUpdate runs it without reading the returned rowid.
		/// </summary>
		private DbCommand GetInsertTrackLayoutCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [TrackLayouts]([Id], [Data]) Values(@p0, @p1); SELECT last_insert_rowid();";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Binary);

			return cmd;
		}

		/// <summary>
		/// Returns the new BackupId, which callers then link to restore points.
		/// </summary>
		private DbCommand GetInsertBackupTrackLayoutCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Backup_TrackLayouts]([Revision], [Backuped], [TrackLayouts_Id], [Data]) Values(@p0, @p1, @p2, @p3); SELECT last_insert_rowid();";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int32);
			AddParam(cmd, "p2", DbType.Int64);
			AddParam(cmd, "p3", DbType.Binary);

			return cmd;
		}

		/// <summary>
		/// Links a restore point to a layout backup row by BackupId.
		/// </summary>
		private DbCommand GetInsertAssociationTrackLayoutCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Associations_TrackLayouts]([RestorePointId], [BackupId]) Values(@p0, @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Used once per tag id by ExecuteSetTags.
		/// </summary>
		private DbCommand GetInsertObjectTagCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [Objects2Tags]([Object_Id], [Tag_Id]) VALUES(@p0, @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Unlike live tags, backed-up tag rows are kept per restore point.
		/// </summary>
		private DbCommand GetInsertBackupTagCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Backup_Objects2Tags]([RestorePointId], [Object_Id], [Tag_Id]) VALUES(@p0, @p1, @p2);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);
			AddParam(cmd, "p2", DbType.Int64);

			return cmd;
		}


		/// <summary>
		/// Gives a new live object a revision row.
		/// </summary>
		private DbCommand GetInsertObjectRevisionCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Revision_Objects]([Id], [Revision]) Values(@p0, @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Gives a new live layout a revision row.
		/// </summary>
		private DbCommand GetInsertTrackLayoutRevisionCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Revision_TrackLayouts]([Id], [Revision]) Values(@p0, @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		private DbCommand GetInsertGeometryRevisionCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "INSERT INTO [RestorePoint_Revision_Geometries]([Id], [Revision]) Values(@p0, @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		#endregion

		#region update

		private DbCommand GetUpdateBoundsCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "UPDATE [Objects] SET Bounds_X1 = @p1, Bounds_X2 = @p2, Bounds_Y1 = @p3, Bounds_Y2 = @p4, Bounds_Z1 = @p5, Bounds_Z2 = @p6, Bounds_T1 = @p7, Bounds_T2 = @p8 WHERE [Objects].Id = @p0;";
			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int32);
			AddParam(cmd, "p2", DbType.Int32);
			AddParam(cmd, "p3", DbType.Int32);
			AddParam(cmd, "p4", DbType.Int32);
			AddParam(cmd, "p5", DbType.Int32);
			AddParam(cmd, "p6", DbType.Int32);
			AddParam(cmd, "p7", DbType.Int32);
			AddParam(cmd, "p8", DbType.Int32);
			return cmd;
		}

		/// <summary>
		/// Same index order as the live bounds update, with parameter 0 matched against BackupId so
		/// exactly one backed-up row is changed.
		/// </summary>
		private DbCommand GetUpdateBackupBoundsCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "UPDATE [RestorePoint_Backup_Objects] SET Bounds_X1 = @p1, Bounds_X2 = @p2, Bounds_Y1 = @p3, Bounds_Y2 = @p4, Bounds_Z1 = @p5, Bounds_Z2 = @p6, Bounds_T1 = @p7, Bounds_T2 = @p8 WHERE BackupId = @p0;";
			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int32);
			AddParam(cmd, "p2", DbType.Int32);
			AddParam(cmd, "p3", DbType.Int32);
			AddParam(cmd, "p4", DbType.Int32);
			AddParam(cmd, "p5", DbType.Int32);
			AddParam(cmd, "p6", DbType.Int32);
			AddParam(cmd, "p7", DbType.Int32);
			AddParam(cmd, "p8", DbType.Int32);
			return cmd;
		}

		/// <summary>
		/// p0 is the old parent, p1 the child and p2 the new parent; ExecuteUpdateChildren fixes p0
		/// and p2 and loops over p1.
		/// </summary>
		private DbCommand GetUpdateChildCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "UPDATE [Parent2Children] SET [Parent_Id] = @p2 WHERE ([Parent_Id] = @p0 AND [Child_Id] = @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);
			AddParam(cmd, "p2", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// p0 restore point, p1 old parent, p2 child, p3 new parent.
		/// </summary>
		private DbCommand GetUpdateBackupChildCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "UPDATE [RestorePoint_Backup_Parent2Children] SET [Parent_Id] = @p3 WHERE ([RestorePointId] = @p0 AND [Parent_Id] = @p1 AND [Child_Id] = @p2);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);
			AddParam(cmd, "p2", DbType.Int64);
			AddParam(cmd, "p3", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Used for part one, whose layout row already exists under the track's id.
		/// </summary>
		private DbCommand GetUpdateTrackLayoutCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "UPDATE [TrackLayouts] SET [Data] = @p1 WHERE [Id] = @p0";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Binary);

			return cmd;
		}

		/// <summary>
		/// Also rewrites Revision, so the updated row takes the backed-up track's revision.
		/// </summary>
		private DbCommand GetUpdateBackupTrackLayoutCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "UPDATE [RestorePoint_Backup_TrackLayouts] SET [Data] = @p1, [Revision] = @p2 WHERE [BackupId] = @p0";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Binary);
			AddParam(cmd, "p2", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Moves an existing layout revision row to the track's revision.
		/// </summary>
		private DbCommand GetUpdateTrackLayoutRevisionCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "Update [RestorePoint_Revision_TrackLayouts] SET [Revision] = @p1 WHERE [Id] = @p0;";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		#endregion

		#region delete

		private DbCommand GetDeleteTrackCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = @"DELETE FROM [Parent2Children] WHERE ([Parent_Id] = @p0) OR ([Child_Id] = @p0);
DELETE FROM [Objects2Tags] WHERE ([Object_Id] = @p0);
DELETE FROM [TrackLayouts] WHERE ([Id] = @p0);
DELETE FROM [Objects] WHERE ([Id] = @p0);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Removes the associations before the backup row they refer to, both by BackupId.
		/// </summary>
		private DbCommand GetDeleteBackupTrackCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = @"DELETE FROM [RestorePoint_Associations_Objects] WHERE ([BackupId] = @p0);
DELETE FROM [RestorePoint_Backup_Objects] WHERE ([BackupId] = @p0);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// p0 is the restore point and p1 the object id; both statements use the same pair.
		/// </summary>
		private DbCommand GetDeleteBackupTrackRestorePointCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			// Both the Parent_Id and the Child_Id match are limited to the given restore
			// point.
			cmd.CommandText = @"DELETE FROM [RestorePoint_Backup_Parent2Children] WHERE ([RestorePointId] = @p0 AND ([Parent_Id] = @p1 OR [Child_Id] = @p1));
DELETE FROM [RestorePoint_Backup_Objects2Tags] WHERE ([RestorePointId] = @p0 AND [Object_Id] = @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Deletes one layout backup row; its restore point links are removed separately
		/// beforehand.
		/// </summary>
		private DbCommand GetDeleteBackupTrackLayoutCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "DELETE FROM [RestorePoint_Backup_TrackLayouts] WHERE [BackupId] = @p0;";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);

			return cmd;
		}

		/// <summary>
		/// Detaches one layout backup row from one restore point, leaving the row itself.
		/// </summary>
		private DbCommand GetDeleteBackupTrackLayoutRestorePointCommand(DbConnection db)
		{
			DbCommand cmd = db.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "DELETE FROM [RestorePoint_Associations_TrackLayouts] WHERE ([RestorePointId] = @p0 AND [BackupId] = @p1);";

			cmd.Prepare();
			AddParam(cmd, "p0", DbType.Int64);
			AddParam(cmd, "p1", DbType.Int64);

			return cmd;
		}
		#endregion

		private void AddParam(DbCommand cmd, string name, DbType type)
		{
			var p = cmd.CreateParameter();
			p.ParameterName = name;
			p.DbType = type;
			cmd.Parameters.Add(p);
		}
		#endregion

		#region data access

		#region read

		/// <summary>
		/// Lazy iterator: the query runs when enumeration starts and the reader is disposed when it
		/// ends, which is why the caller calls ToArray. Color is read as a 64-bit integer and
		/// narrowed to int.
		/// </summary>
		private IEnumerable<Track_For_2_0> ExecuteTracksQuery(DbCommand command)
		{
			using ( DbDataReader reader = command.ExecuteReader() )
			{
				foreach ( IDataRecord record in reader )
				{
					yield return new Track_For_2_0
					{
						Id = record.GetInt64(0),
						Name = record.GetString(1),
						Color = (int)record.GetInt64(2),
						ScopeId = record.GetInt64(3)
					};
				}
			}
		}

		/// <summary>
		/// Same as ExecuteTracksQuery but also fills BackupId and Revision from the backup row.
		/// </summary>
		private IEnumerable<Track_For_2_0> ExecuteBackupTracksQuery(DbCommand command)
		{
			using ( DbDataReader reader = command.ExecuteReader() )
			{
				foreach ( IDataRecord record in reader )
				{
					yield return new Track_For_2_0
					{
						BackupId = record.GetInt64(0),
						Id = record.GetInt64(1),
						Name = record.GetString(2),
						Color = (int)record.GetInt64(3),
						ScopeId = record.GetInt64(4),
						Revision = record.GetInt64(5)
					};
				}
			}
		}


		/// <summary>
		/// Repeated child ids keep the last row read; no rows give an empty dictionary.
		/// </summary>
		private IDictionary<long, ObjectBounds> ExecuteChildrenQuery(DbCommand command, long trackId)
		{
			command.Parameters[0].Value = trackId;
			var dict = new Dictionary<long, ObjectBounds>();
			using ( DbDataReader reader = command.ExecuteReader() )
			{
				foreach ( IDataRecord record in reader )
				{
					dict[record.GetInt64(0)] = new ObjectBounds(
						(int)record.GetInt64(1), (int)record.GetInt64(2),
						(int)record.GetInt64(3), (int)record.GetInt64(4),
						(int)record.GetInt64(5), (int)record.GetInt64(6),
						(int)record.GetInt64(7), (int)record.GetInt64(8));
				}
			}
			return dict;
		}

		/// <summary>
		/// Builds child bounds for a backed-up track in two steps. The first reader collects saved
		/// bounds across all restore points, a later row for the same child overwriting an earlier
		/// one, and notes children whose saved bounds are null. After that reader is closed, each
		/// noted child gets its live bounds from Objects, replacing any saved entry; a child
		/// missing from Objects keeps only a saved entry, if any.
		/// </summary>
		private IDictionary<long, ObjectBounds> ExecuteBackupChildrenQuery(DbCommand childrenCommand, DbCommand backupChildBoundCommand, DbCommand childBoundsCommand, long trackId)
		{
			var dict = new Dictionary<long, ObjectBounds>();
			var missingChildren = new List<long>();

			backupChildBoundCommand.Parameters[0].Value = trackId;
			using ( DbDataReader reader = backupChildBoundCommand.ExecuteReader() )
			{
				foreach ( IDataRecord record in reader )
				{
					// Only Bounds_X1 is tested; a non-null X1 means all eight columns are read as
					// saved bounds.
					if ( !record.IsDBNull(2) )
					{
						dict[record.GetInt64(0)] = new ObjectBounds(
							(int)record.GetInt64(2), (int)record.GetInt64(3),
							(int)record.GetInt64(4), (int)record.GetInt64(5),
							(int)record.GetInt64(6), (int)record.GetInt64(7),
							(int)record.GetInt64(8), (int)record.GetInt64(9));
					}
					else
					{
						missingChildren.Add(record.GetInt64(0));
					}
				}
			}

			foreach ( long childId in missingChildren )
			{
				childBoundsCommand.Parameters[0].Value = childId;
				using ( DbDataReader reader = childBoundsCommand.ExecuteReader() )
				{
					foreach ( IDataRecord record in reader )
					{
						dict[childId] = new ObjectBounds(
							(int)record.GetInt64(0), (int)record.GetInt64(1),
							(int)record.GetInt64(2), (int)record.GetInt64(3),
							(int)record.GetInt64(4), (int)record.GetInt64(5),
							(int)record.GetInt64(6), (int)record.GetInt64(7));
						// Only the first row is read.
						break;
					}
				}
			}

			return dict;
		}


		/// <summary>
		/// Returns an empty layout when there is no row or its Data is null or empty; only the
		/// first row is read.
		/// </summary>
		private TrackLayout_For_2_0 ExecuteTrackLayoutQuery(DbCommand command, long trackId)
		{
			command.Parameters[0].Value = trackId;
			var layout = new TrackLayout_For_2_0();
			using ( DbDataReader reader = command.ExecuteReader() )
			{
				foreach ( IDataRecord record in reader )
				{
					byte[] data = GetBytes(record, 0);
					if ( data != null )
					{
						TrackLayoutSerializer_For_2_0.Read(data, layout.Sections, layout.Connections);
					}
					break;
				}
			}
			return layout;
		}

		/// <summary>
		/// Fills BackupId and RestorePointIds from the layout backup row, then reads saved data,
		/// falling back to the live layout.
		/// </summary>
		private TrackLayout_For_2_0 ExecuteBackupTrackLayoutQuery(DbCommand queryIdCommand, DbCommand queryRestorePointsCommand, DbCommand queryBackedUpLayoutCommand, DbCommand queryLayoutCommand, long trackId, long restorePointId)
		{
			queryBackedUpLayoutCommand.Parameters[0].Value = trackId;
			queryBackedUpLayoutCommand.Parameters[1].Value = restorePointId;

			var layout = new TrackLayout_For_2_0();

			// ExecuteQuery is lazy; First both runs it and disposes its reader after one row, and
			// throws when no layout backup row is linked to this track and restore point.
			layout.BackupId = ExecuteQuery(queryIdCommand, trackId, restorePointId).First();
			layout.RestorePointIds = ExecuteQuery(queryRestorePointsCommand, layout.BackupId).ToArray();

			using ( DbDataReader reader = queryBackedUpLayoutCommand.ExecuteReader() )
			{
				foreach ( IDataRecord record in reader )
				{
					byte[] data = GetBytes(record, 0);
					if ( data != null )
					{
						TrackLayoutSerializer_For_2_0.Read(data, layout.Sections, layout.Connections);
					}
					// Returns on the first Backuped 1 row even when its Data is empty, so the live
					// fallback runs only when no such row exists.
					return layout;
				}
			}

			// Fallback keeps the BackupId and restore points set above; only the sections and
			// connections come from the live row.
			queryLayoutCommand.Parameters[0].Value = trackId;
			using ( DbDataReader reader = queryLayoutCommand.ExecuteReader() )
			{
				foreach ( IDataRecord record in reader )
				{
					byte[] data = GetBytes(record, 0);
					if ( data != null )
					{
						TrackLayoutSerializer_For_2_0.Read(data, layout.Sections, layout.Connections);
					}
					break;
				}
			}
			return layout;
		}

		#endregion

		#region write

		/// <summary>
		/// Indexes 1 to 8 hold the bounds and 9 to 11 color, scope and type, matching the insert's
		/// parameter order.
		/// </summary>
		private long ExecuteInsertTrack(DbCommand command, string name, int color, long scopeId, ObjectBounds bounds)
		{
			command.Parameters[0].Value = name;
			command.Parameters[1].Value = bounds.X1;
			command.Parameters[2].Value = bounds.X2;
			command.Parameters[3].Value = bounds.Y1;
			command.Parameters[4].Value = bounds.Y2;
			command.Parameters[5].Value = bounds.Z1;
			command.Parameters[6].Value = bounds.Z2;
			command.Parameters[7].Value = bounds.T1;
			command.Parameters[8].Value = bounds.T2;
			command.Parameters[9].Value = color;
			command.Parameters[10].Value = scopeId;
			// Type_Id 40 is the value the track queries select on, so new parts are read as tracks
			// like the original.
			command.Parameters[11].Value = 40;

			object o = command.ExecuteScalar();
			// ExecuteScalar returns the last_insert_rowid value; anything that is not a boxed long
			// gives 0.
			return o as long? ?? default;
		}

		/// <summary>
		/// For backuped 0 every data column from name to Type_Id is nulled and name, color, scopeId
		/// and bounds are ignored, which lets callers pass null bounds; otherwise the track data is
		/// written with Type_Id 40.
		/// </summary>
		private long ExecuteInsertBackupTrack(DbCommand command, long revision, int backuped, long objectId, string name, int color, long scopeId, ObjectBounds bounds)
		{
			command.Parameters[0].Value = revision;
			command.Parameters[1].Value = backuped;
			command.Parameters[2].Value = objectId;

			if ( backuped == 0 )
			{
				command.Parameters[3].Value = null;
				command.Parameters[4].Value = null;
				command.Parameters[5].Value = null;
				command.Parameters[6].Value = null;
				command.Parameters[7].Value = null;
				command.Parameters[8].Value = null;
				command.Parameters[9].Value = null;
				command.Parameters[10].Value = null;
				command.Parameters[11].Value = null;
				command.Parameters[12].Value = null;
				command.Parameters[13].Value = null;
				command.Parameters[14].Value = null;
			}
			else
			{
				command.Parameters[3].Value = name;
				command.Parameters[4].Value = bounds.X1;
				command.Parameters[5].Value = bounds.X2;
				command.Parameters[6].Value = bounds.Y1;
				command.Parameters[7].Value = bounds.Y2;
				command.Parameters[8].Value = bounds.Z1;
				command.Parameters[9].Value = bounds.Z2;
				command.Parameters[10].Value = bounds.T1;
				command.Parameters[11].Value = bounds.T2;
				command.Parameters[12].Value = color;
				command.Parameters[13].Value = scopeId;
				command.Parameters[14].Value = 40;
			}

			object o = command.ExecuteScalar();
			return o as long? ?? default;
		}


		/// <summary>
		/// Serializes sections and connections into one blob. Used both to update part one's layout
		/// row and, with the insert command, to create a new part's row, since both commands take
		/// id then data.
		/// </summary>
		private void ExecuteTrackLayoutUpdate(DbCommand command, long id, TrackLayout_For_2_0 layout)
		{
			command.Parameters[0].Value = id;
			command.Parameters[1].Value = TrackLayoutSerializer_For_2_0.Write(layout.Sections, layout.Connections);

			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Parameter 0 is the BackupId of the row to rewrite and parameter 2 the revision it is
		/// given.
		/// </summary>
		private void ExecuteBackupTrackLayoutUpdate(DbCommand command, long revision, long id, TrackLayout_For_2_0 layout)
		{
			command.Parameters[0].Value = id;
			command.Parameters[1].Value = TrackLayoutSerializer_For_2_0.Write(layout.Sections, layout.Connections);
			command.Parameters[2].Value = revision;

			command.ExecuteNonQuery();
		}

		/// <summary>
		/// A null layout writes no data, which the live pass uses for Backuped 0 placeholder rows.
		/// </summary>
		private long ExecuteInsertBackupedTrackLayout(DbCommand command, long revision, int backuped, long id, TrackLayout_For_2_0 layout)
		{
			command.Parameters[0].Value = revision;
			command.Parameters[1].Value = backuped;
			command.Parameters[2].Value = id;
			command.Parameters[3].Value = (layout == null) ? null : TrackLayoutSerializer_For_2_0.Write(layout.Sections, layout.Connections);

			object o = command.ExecuteScalar();
			return o as long? ?? default;
		}


		/// <summary>
		/// Z bounds are the last coordinates written; T bounds are not stored for geometries.
		/// </summary>
		private long ExecuteInsertGeometry(DbCommand command, long trackId, ObjectBounds bounds)
		{
			command.Parameters[0].Value = bounds.X1;
			command.Parameters[1].Value = bounds.X2;
			command.Parameters[2].Value = bounds.Y1;
			command.Parameters[3].Value = bounds.Y2;
			command.Parameters[4].Value = bounds.Z1;
			command.Parameters[5].Value = bounds.Z2;
			command.Parameters[6].Value = null; // NULL
			command.Parameters[7].Value = trackId;
			// Every geometry this migration creates is written with Type_Id 12.
			command.Parameters[8].Value = 12;

			object o = command.ExecuteScalar();
			return o as long? ?? default;
		}

		/// <summary>
		/// For backuped 0 every data column is nulled and bounds and trackId are ignored; otherwise
		/// the bounds, owning track and Type_Id 12 are written.
		/// </summary>
		private long ExecuteInsertBackupGeometry(DbCommand command, long revision, int backuped, long geometryId, long trackId, ObjectBounds bounds)
		{
			command.Parameters[0].Value = revision;
			command.Parameters[1].Value = backuped;
			command.Parameters[2].Value = geometryId;

			if ( backuped == 0 )
			{
				command.Parameters[3].Value = null;
				command.Parameters[4].Value = null;
				command.Parameters[5].Value = null;
				command.Parameters[6].Value = null;
				command.Parameters[7].Value = null;
				command.Parameters[8].Value = null;
				command.Parameters[9].Value = null;
				command.Parameters[10].Value = null;
				command.Parameters[11].Value = null;
			}
			else
			{
				command.Parameters[3].Value = bounds.X1;
				command.Parameters[4].Value = bounds.X2;
				command.Parameters[5].Value = bounds.Y1;
				command.Parameters[6].Value = bounds.Y2;
				command.Parameters[7].Value = bounds.Z1;
				command.Parameters[8].Value = bounds.Z2;
				command.Parameters[9].Value = null; // NULL
				command.Parameters[10].Value = trackId;
				command.Parameters[11].Value = 12;
			}

			object o = command.ExecuteScalar();
			return o as long? ?? default;
		}

		/// <summary>
		/// Parameter 0 is the row key, live object id or BackupId depending on the command passed,
		/// followed by the eight bounds.
		/// </summary>
		private void ExecuteUpdateBounds(DbCommand command, long trackId, ObjectBounds bounds)
		{
			command.Parameters[0].Value = trackId;
			command.Parameters[1].Value = bounds.X1;
			command.Parameters[2].Value = bounds.X2;
			command.Parameters[3].Value = bounds.Y1;
			command.Parameters[4].Value = bounds.Y2;
			command.Parameters[5].Value = bounds.Z1;
			command.Parameters[6].Value = bounds.Z2;
			command.Parameters[7].Value = bounds.T1;
			command.Parameters[8].Value = bounds.T2;

			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Old and new parent stay fixed while only the child parameter changes per statement; an
		/// empty childrenIds list changes nothing.
		/// </summary>
		private void ExecuteUpdateChildren(DbCommand command, long oldTrackId, long newTrackId, IEnumerable<long> childrenIds)
		{
			command.Parameters[0].Value = oldTrackId;
			command.Parameters[2].Value = newTrackId;

			foreach ( long childId in childrenIds )
			{
				command.Parameters[1].Value = childId;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Same as ExecuteUpdateChildren, restricted to one restore point through parameter 0.
		/// </summary>
		private void ExecuteUpdateBackupChildren(DbCommand command, long restorePointId, long oldTrackId, long newTrackId, IEnumerable<long> childrenIds)
		{
			command.Parameters[0].Value = restorePointId;
			command.Parameters[1].Value = oldTrackId;
			command.Parameters[3].Value = newTrackId;

			foreach ( long childId in childrenIds )
			{
				command.Parameters[2].Value = childId;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// One insert per tag id, in the order given; an empty array inserts nothing.
		/// </summary>
		private void ExecuteSetTags(DbCommand command, long trackId, long[] tagIds)
		{
			command.Parameters[0].Value = trackId;

			foreach ( long tagId in tagIds )
			{
				command.Parameters[1].Value = tagId;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Restore point and object stay fixed; one insert per tag id.
		/// </summary>
		private void ExecuteSetBackupTags(DbCommand command, long restorePointId, long trackId, long[] tagIds)
		{
			command.Parameters[0].Value = restorePointId;
			command.Parameters[1].Value = trackId;

			foreach ( long tagId in tagIds )
			{
				command.Parameters[2].Value = tagId;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Assigns the first parameters.Length parameters in index order, then yields column 0 of
		/// each row. Being an iterator, it does nothing, not even assign parameters, until
		/// enumerated, so callers materialize it at once with ToArray or First.
		/// </summary>
		private IEnumerable<long> ExecuteQuery(DbCommand command, params long[] parameters)
		{
			for ( int i = 0; i < parameters.Length; i++ )
			{
				command.Parameters[i].Value = parameters[i];
			}
			using ( DbDataReader reader = command.ExecuteReader() )
			{
				foreach ( IDataRecord record in reader )
				{
					yield return record.GetInt64(0);
				}
			}
		}

		/// <summary>
		/// Eager counterpart of ExecuteQuery: sets parameters by index and runs the statement
		/// immediately. For example, Execute(insertGeomRevision, geometryId, trackRevision) binds
		/// p0 to the geometry id and p1 to the revision.
		/// </summary>
		private void Execute(DbCommand command, params long[] parameters)
		{
			for ( int i = 0; i < parameters.Length; i++ )
			{
				command.Parameters[i].Value = parameters[i];
			}
			command.ExecuteNonQuery();
		}


		/// <summary>
		/// Returns null for a NULL column and for zero-length data, so callers need only check for
		/// null before deserializing.
		/// </summary>
		private static byte[] GetBytes(IDataRecord @record, int index)
		{
			if ( record.IsDBNull(index) )
				return null;

			// Calling GetBytes with a null buffer returns the field's length; the second call then
			// copies that many bytes from offset 0.
			long numBytes = record.GetBytes(index, 0, null, 0, 0);
			if ( numBytes > 0 )
			{
				byte[] result = new byte[numBytes];
				record.GetBytes(index, 0, result, 0, (int)numBytes);
				return result;
			}
			return null;
		}
		#endregion

		#endregion
	}
}
