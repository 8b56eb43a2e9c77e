/*
 * Makes tags scope-specific by splitting each tag that is used in several scopes into one tag per
 * scope, then carries that split through the restore point backups. Execute deletes tags no object
 * uses. The original id is kept for the lowest scope, and a copied tag is made for every other
 * scope; object links and style rules are moved to the copies. The resulting old tag → scope → tag
 * mapping in m_tagIdMap drives MigrateRestorePoints. That step splits tag backups, copies revision
 * rows and rewrites the object-tag backup links through temp tables. The three command fields are
 * set only inside MigrateRestorePoints and disposed when it returns, so the helpers that use them
 * work only during that call.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace calnera.objectstore.sqlite.database
{
  internal class Migration_1_11 : IMigrationStep
  {
    const string SQL_SET_SCOPE_ID = "UPDATE [Tags] SET [Scope_Id] = @p1 WHERE [Id] = @p0";
    const string SQL_COPY_TAG =
      "INSERT INTO [Tags] ([Name],[Scope_Id]) SELECT [Name], @p1 FROM [Tags] WHERE [Id] = @p0; SELECT last_insert_rowid();";
    const string SQL_UPDATE_TAG_ID = @"
UPDATE [Objects2Tags] SET [Tag_Id] = @p2 WHERE [Tag_Id]=@p0 AND [Object_Id] IN
(
SELECT [O2T].[Object_Id] FROM [Objects2Tags] AS [O2T] JOIN [Objects] AS [OBJ] ON ([O2T].[Object_Id] = [OBJ].[Id]) WHERE ([O2T].[Tag_Id] = @p0 AND [OBJ].[Scope_Id] = @p1)
);
UPDATE [StyleRules] SET [Tag_Id] = @p2 WHERE ([Tag_Id]=@p0 AND [Scope] = @p1);
";
    const string SQL_SELECT_TAGS = "SELECT [Id] FROM [Tags]";
    const string SQL_SELECT_SCOPES = @"
SELECT DISTINCT [OBJ].[Scope_Id] FROM [Objects2Tags] AS [O2T] INNER JOIN [Objects] AS [OBJ] ON ([O2T].[Object_Id] = [OBJ].[Id])
WHERE [O2T].[Tag_Id] = @p0
ORDER BY [OBJ].[Scope_Id]
";
    const string SQL_MAX_BACKUP_TAGID =
      "SELECT COALESCE(max([Tags_Id]), 0) FROM [RestorePoint_Backup_Tags];";
    const string SQL_MAX_TAGID = "SELECT COALESCE(max([Id]), 0) FROM [Tags];";

    private DbCommand m_insertTagBackupCommand;
    private DbCommand m_setTagBackupScopeCommand;
    private DbCommand m_associateTagsBackupCommand;
    private long m_maxTagId;

    public string Version => "1.11";

    public bool Required => true;

    public void Execute(DbConnection db)
    {
      db.ExecuteSqlCommand(Resources.migrate_1_11);

      // process
      var originalTags = db.SqlQueryLong(SQL_SELECT_TAGS).ToArray();

      // Stays -1 when there is no backup table, which tells the cleanup below that no dummy row
      // was inserted.
      long maxDummyId = -1;
      if (HasTagBackups(db))
      {
        var maxBackupTagId = db.ExecuteScalar<long>(SQL_MAX_BACKUP_TAGID);
        var maxTagId = db.ExecuteScalar<long>(SQL_MAX_TAGID);
        // Example: if the highest backed-up tag id is 40 and the highest live tag id is 25, the
        // dummy gets 41. Tags copied afterwards then receive ids above 41, so they cannot collide
        // with an id still referenced by a backup.
        maxDummyId = System.Math.Max(maxBackupTagId, maxTagId) + 1;
        // insert a dummy record, to make sure no id will be hit when copying tags
        db.ExecuteSqlCommand("INSERT INTO [Tags] ([Id], [Name], [Scope_Id]) VALUES (@p0, 'dummy', -1);",
          maxDummyId);
      }

      using (var tagScopesCmd = CreateCommand(db, SQL_SELECT_SCOPES, 1))
      using (var copyTagCmd = CreateCommand(db, SQL_COPY_TAG, 2))
      using (var setScopeCmd = CreateCommand(db, SQL_SET_SCOPE_ID, 2))
      using (var updateTagIdCmd = CreateCommand(db, SQL_UPDATE_TAG_ID, 3))
      {
        foreach (var tagId in originalTags)
        {
          // get scopes for tag_id from objects2tags
          var scopes = ExecuteQuery(tagScopesCmd, tagId).ToArray();
          // A deleted unused tag gets no entry in m_tagIdMap. If backups still reference it,
          // MigrateRestorePointTagBackup later gives its old id to the first scope it sees.
          if (scopes.Length == 0)
          {
            // remove unused tag
            db.ExecuteSqlCommand("DELETE FROM [Tags] WHERE Id = @p0", tagId);
            continue;
          }
          // set scope for existing tag
          ExecuteNonQuery(setScopeCmd, tagId, scopes[0]);

          // Example: tag 4 used in scopes 2, 5 and 9 keeps id 4 for scope 2 and gets copies, say
          // 30 and 31, for scopes 5 and 9. Its map is then {2→4, 5→30, 9→31}.
          var tagIdMap = new System.Collections.Generic.Dictionary<long, long>();
          tagIdMap[scopes[0]] = tagId;

          foreach (var scopeId in scopes.Skip(1))
          {
            // copy tag for other scopes
            var newTagId = ExecuteQuery(copyTagCmd, tagId, scopeId).First();

            // update objects2tags & stylerules to match new tag
            ExecuteNonQuery(updateTagIdCmd, tagId, scopeId, newTagId);
            tagIdMap[scopeId] = newTagId;
          }
          m_tagIdMap[tagId] = tagIdMap;
        }

        // Read after all copies and while the dummy row still exists, so ids handed out later for
        // backups start above both.
        m_maxTagId = db.ExecuteScalar<long>(SQL_MAX_TAGID);

        MigrateRestorePoints(db, m_tagIdMap);
        if (maxDummyId != -1)
        {
          // clean up dummy tag record
          db.ExecuteSqlCommand("DELETE FROM [Tags] WHERE [Id]=@p0;", maxDummyId);
        }
      }
    }

    /// <summary>
    /// Checks sqlite_master for the table, which exists only in databases with restore point data.
    /// </summary>
    private bool HasTagBackups(DbConnection db)
    {
      return db.ExecuteScalar<long>(@"SELECT count(*) FROM sqlite_master WHERE type='table' AND name='RestorePoint_Backup_Tags';") != 0;
    }

    /// <summary>
    /// Old tag id → (scope id → tag id used in that scope). Execute fills it for live tags,
    /// MigrateRestorePointTagBackup extends it for backup-only scopes, and UpdateTagRevisions and
    /// StoreTagIdMap read it.
    /// </summary>
    private readonly Dictionary<long, Dictionary<long, long>> m_tagIdMap = new Dictionary<long, Dictionary<long, long>>();

    private void MigrateRestorePoints(DbConnection db, Dictionary<long, Dictionary<long, long>> tagIdMap)
    {
      if (!HasTagBackups(db))
      {
        return;
      }

      // add scope_id column
      ExecuteNonQuery(CreateCommand(db, @"INSERT INTO [RestorePoint_Backup_Tags_new]     ([BackupId], [Revision], [Backuped], [Tags_Id], [Name], [Scope_Id])     SELECT [BackupId], [Revision], [Backuped], [Tags_Id], [Name], -1 FROM [RestorePoint_Backup_Tags]; DROP TABLE [RestorePoint_Backup_Tags]; ALTER TABLE [RestorePoint_Backup_Tags_new] RENAME TO [RestorePoint_Backup_Tags] ", 0));

      using var insertTagBackupCommand = CreateCommand(db, @"INSERT INTO [RestorePoint_Backup_Tags]    ([Revision], [Backuped], [Tags_Id], [Name], [Scope_Id])    SELECT[Revision], [Backuped], @p0, [Name], @p1 FROM[RestorePoint_Backup_Tags] WHERE [BackupId]=@p2; SELECT last_insert_rowid();", 3);
      using var setTagBackupScopeCommand = CreateCommand(db, "UPDATE [RestorePoint_Backup_Tags] SET [Scope_Id]=@p0 WHERE [BackupId]=@p1;", 2);
      using var associateTagsBackupCommand = CreateCommand(db, @"INSERT INTO RestorePoint_Associations_Tags    ([RestorePointId], [BackupId])    SELECT a.[RestorePointId], @p0 FROM [RestorePoint_Associations_Tags] a WHERE a.[BackupId]=@p1;", 2);

      // The helpers SetTagBackupScopeId, InsertTagBackup and AssociateRestorePointsWithTagBackup
      // use these fields, and they are only valid until the using declarations above dispose the
      // commands at the end of this method.
      m_insertTagBackupCommand = insertTagBackupCommand;
      m_setTagBackupScopeCommand = setTagBackupScopeCommand;
      m_associateTagsBackupCommand = associateTagsBackupCommand;
      // map tag_backups and update references
      using (var command = CreateCommand(db, @"SELECT rbt.BackupId, rbt.Tags_Id, COALESCE(rbo.Scope_Id, o.Scope_Id) AS Scope_Id FROM RestorePoint_Backup_Tags rbt JOIN RestorePoint_Associations_Tags rat ON rbt.BackupId=rat.BackupId JOIN RestorePoint_Associations_Objects rao ON rat.RestorePointId=rao.RestorePointId JOIN RestorePoint_Backup_Objects rbo ON rao.BackupId=rbo.BackupId LEFT JOIN Objects o ON rbo.Objects_Id=o.Id GROUP BY rbt.BackupId, COALESCE(rbo.Scope_Id, o.Scope_Id);", 0))
      using (var reader = command.ExecuteReader())
      {
        foreach (IDataRecord record in reader)
        {
          var backupId = record.GetInt64(0);
          var tagId = record.GetInt64(1);
          // The scope is null when the object backup has no scope and the object no longer exists;
          // such a backup is left with Scope_Id -1.
          if (record.IsDBNull(2))
          {
            continue;
          }
          var scopeId = record.GetInt64(2);
          MigrateRestorePointTagBackup(db, backupId, tagId, scopeId);
        }
      }
      // These steps rely on m_tagIdMap being complete, so they must run after every tag backup has
      // been mapped.
      UpdateTagRevisions(db);
      MapObject2TagBackupsToNewTagIds(db);
      // Creating a unique index fails if duplicate (Tags_Id, Revision) pairs remain, so it comes
      // only after backups have been split onto their per-scope tag ids.
      db.ExecuteSqlCommand("CREATE UNIQUE INDEX[IDX_RestorePoint_Backup_Tags] ON [RestorePoint_Backup_Tags]([Tags_Id],[Revision]);");
      RecreateBackupTriggers(db);
    }

    private void RecreateBackupTriggers(DbConnection db)
    {
      db.ExecuteSqlCommand(Resources.migrate_1_11_restorepoint);
    }

    /// <summary>
    /// Builds a temp lookup from object and restore point to scope, preferring the scope stored in
    /// the object backup. Each object-tag backup row then takes the new tag id mapped for its tag
    /// in that scope. COALESCE keeps the old Tag_Id when no mapping matches, and OR IGNORE skips
    /// any row whose change would break a uniqueness constraint.
    /// </summary>
    private void MapObject2TagBackupsToNewTagIds(DbConnection db)
    {
      // batch
      StoreTagIdMap(db);
      var sql = @"CREATE TEMP TABLE [ObjRpScope] AS  SELECT         [rbo].[Objects_Id] AS [ObjectId],         [rao].[RestorePointId],         COALESCE([rbo].[Scope_Id], [o].[Scope_Id]) AS [ScopeId]  FROM [RestorePoint_Backup_Objects] [rbo] JOIN [RestorePoint_Associations_Objects] [rao] ON [rbo].[BackupId]=[rao].[BackupId] LEFT JOIN [Objects] [o] ON [rbo].[Objects_Id] = [o].[Id];  CREATE INDEX [IDX_ObjRpScope] ON [ObjRpScope] ([ObjectId], [RestorePointId]);";

      // using normal UPDATE...FROM statement with multiple JOINs leads to insane SQLite memory consumption
      sql += @" UPDATE OR IGNORE RestorePoint_Backup_Objects2Tags SET Tag_Id = COALESCE((   SELECT tim.NewTagId    FROM RestorePoint_Backup_Objects2Tags o2t    JOIN ObjRpScope scopeLookup ON o2t.Object_Id = scopeLookup.ObjectId AND o2t.RestorePointId = scopeLookup.RestorePointId    JOIN TagIdMap tim ON o2t.Tag_Id = tim.OldTagId    WHERE tim.[ScopeId] = scopeLookup.ScopeId AND o2t.rowid = RestorePoint_Backup_Objects2Tags.rowid ), Tag_Id);";
      db.ExecuteSqlCommand(sql);
    }

    /// <summary>
    /// Flattens m_tagIdMap into one row per (old tag, scope, new tag), including rows where the id
    /// is unchanged. This lets the UPDATE in MapObject2TagBackupsToNewTagIds join on it.
    /// </summary>
    private void StoreTagIdMap(DbConnection db)
    {
      db.ExecuteSqlCommand(@"CREATE TEMP TABLE [TagIdMap] (   [OldTagId] INTEGER,   [ScopeId] INTEGER,   [NewTagId] INTEGER);CREATE INDEX IF NOT EXISTS IdxTagIdMap ON TagIdMap(OldTagId);");
      using var cmd = CreateCommand(db, "INSERT INTO [TagIdMap] ([OldTagId], [ScopeId], [NewTagId]) VALUES (@p0, @p1, @p2);", 3);
      foreach (var (oldTagId, scopeIdToTagIdMap) in m_tagIdMap)
      {
        cmd.Parameters[0].Value = oldTagId;
        foreach (var (scopeId, newTagId) in scopeIdToTagIdMap)
        {
          cmd.Parameters[1].Value = scopeId;
          cmd.Parameters[2].Value = newTagId;
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Example with tag 4 mapped as {2→4, 5→30}. Backup 10 seen with scope 2 maps to 4 itself, so
    /// only its Scope_Id is set. Seen with scope 5, it is copied under tag 30, and its restore
    /// points are linked to the copy. Seen with scope 8, which has no entry, it gets the next id
    /// after m_maxTagId, and that id is recorded for scope 8 so later backups reuse it.
    /// </summary>
    private void MigrateRestorePointTagBackup(DbConnection db, long backupId, long tagId, long scopeId)
    {
      // use existing tag id for first tagbackup seen for that original tag id
      if (!m_tagIdMap.TryGetValue(tagId, out var scopeTagIdMapping))
      {
        scopeTagIdMapping = new Dictionary<long, long>();
        scopeTagIdMapping[scopeId] = tagId;
        m_tagIdMap[tagId] = scopeTagIdMapping;
      }

      var reuseExistingTag = false;
      // look up mapped tag_id for given scope_id
      if (!scopeTagIdMapping.TryGetValue(scopeId, out var mappedTagId))
      {
        // The id increases from the maximum read after the live copies, so it does not clash with
        // an existing or copied tag.
        mappedTagId = ++m_maxTagId;
        scopeTagIdMapping[scopeId] = mappedTagId;
      }
      else if (mappedTagId == tagId)
      {
        // re-use current id & insert scope_id
        reuseExistingTag = true;
      }

      if (reuseExistingTag)
      {
        SetTagBackupScopeId(backupId, scopeId);
      }
      else
      {
        // insert new tag backup & migrate restore points
        var newBackupId = InsertTagBackup(mappedTagId, scopeId, backupId);
        AssociateRestorePointsWithTagBackup(backupId, newBackupId);
      }
    }

    /// <summary>
    /// Gives each tag split off from an old tag the same revision numbers as that old tag. The rows
    /// are collected first so the reader is closed before the inserts run.
    /// </summary>
    private void UpdateTagRevisions(DbConnection db)
    {
      using var revCommand = CreateCommand(db, @"SELECT [Id], [Revision] FROM [RestorePoint_Revision_Tags];", 0);
      var missingRevisions = new List<KeyValuePair<long, long>>();
      using (var reader = revCommand.ExecuteReader())
      {
        foreach (IDataRecord record in reader)
        {
          var revTagId = record.GetInt64(0);
          var revision = record.GetInt64(1);
          if (m_tagIdMap.TryGetValue(revTagId, out var scopeMap))
          {
            foreach (var newTagId in scopeMap.Values)
            {
              if (newTagId != revTagId)
              {
                missingRevisions.Add(new KeyValuePair<long, long>(newTagId, revision));
              }
            }
          }
        }
      }

      using var insertCmd = CreateCommand(db, "INSERT INTO [RestorePoint_Revision_Tags] ([Id], [Revision]) VALUES (@p0, @p1);", 2);
      foreach (var kvp in missingRevisions)
      {
        insertCmd.Parameters[0].Value = kvp.Key;
        insertCmd.Parameters[1].Value = kvp.Value;
        insertCmd.ExecuteNonQuery();
      }
    }

    private void SetTagBackupScopeId(long backupId, long scopeId)
    {
      m_setTagBackupScopeCommand.Parameters[0].Value = scopeId;
      m_setTagBackupScopeCommand.Parameters[1].Value = backupId;
      m_setTagBackupScopeCommand.ExecuteNonQuery();
    }

    private long InsertTagBackup(long tagId, long scopeId, long originalBackupId)
    {
      m_insertTagBackupCommand.Parameters[0].Value = tagId;
      m_insertTagBackupCommand.Parameters[1].Value = scopeId;
      m_insertTagBackupCommand.Parameters[2].Value = originalBackupId;
      return (long)m_insertTagBackupCommand.ExecuteScalar();
    }

    private void AssociateRestorePointsWithTagBackup(long originalBackupId, long newBackupId)
    {
      m_associateTagsBackupCommand.Parameters[0].Value = newBackupId;
      m_associateTagsBackupCommand.Parameters[1].Value = originalBackupId;
      m_associateTagsBackupCommand.ExecuteNonQuery();
    }

    private static DbCommand CreateCommand(DbConnection database, string sql, int parameterCount)
    {
      var command = database.CreateCommand();
      command.CommandType = CommandType.Text;
      command.CommandText = sql;
      for (var i = 0; i < parameterCount; i++)
      {
        var parameter = command.CreateParameter();
        parameter.ParameterName = $"p{i}";
        parameter.DbType = DbType.Int64;
        command.Parameters.Add(parameter);
      }
      return command;
    }

    private static IEnumerable<long> ExecuteQuery(DbCommand command, params long[] parameter)
    {
      for (var i = 0; i < parameter.Length; i++)
      {
        command.Parameters[i].Value = parameter[i];
      }
      using (var reader = command.ExecuteReader())
      {
        foreach (IDataRecord record in reader)
        {
          yield return record.GetInt64(0);
        }
      }
    }

    /// <summary>
    /// Sets the first parameter.Length parameters by position and runs immediately, unlike the
    /// deferred ExecuteQuery.
    /// </summary>
    private static int ExecuteNonQuery(DbCommand command, params long[] parameter)
    {
      for (var i = 0; i < parameter.Length; i++)
      {
        command.Parameters[i].Value = parameter[i];
      }
      return command.ExecuteNonQuery();
    }
  }
}
