/*
 * Caches serialized feature values in SQLite: a feature table maps each feature identifier to a
 * numeric id plus flags, and a value table holds one blob per object id and feature id. Each
 * operation borrows a prepared command from its own field by swapping null in with
 * Interlocked.Exchange, builds a fresh command if the slot was empty, runs it, and swaps it back,
 * disposing whatever it displaced. Concurrent callers therefore never work on the same command
 * object. The caller supplies and keeps the connection, and Dispose releases only the cached
 * commands.
 */
using calnera.objectstore.features;
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Threading;
using System.Data;

namespace calnera.objectstore.sqlite.features
{
  /// <summary>
  /// Represents an implementation of the <see cref="IFeatureStore"/> sitting on top of a sqlite database
  /// </summary>
  internal class DbFeatureStore : IDisposable, IFeatureStore
  {
    /// <summary>
    /// Creates an instance of <see cref="DbFeatureStore"/>
    /// </summary>
    /// <param name="version">The creation version to use for the given <paramref name="connection"/></param>
    /// <param name="connection">The connection to the database to use for caching this instance...</param>
    /// <param name="featureTable">The name of the database table for storing registered features</param>
    /// <param name="valueTable">The name of the database table for storing feature value</param>
    public DbFeatureStore(
      string version,
      DbConnection connection,
      string featureTable,
      string valueTable)
    {
      CreateVersion = version;
      // Not owned by this class: Dispose never closes or disposes this connection, and every
      // command built by CreateCommand runs on it.
      m_connection = connection;
      m_featureTable = featureTable;
      m_valueTable = valueTable;
    }

    /// <inheritdoc/>
    public string CreateVersion { get; }

    /// <inheritdoc/>
    public void DropAll()
    {
      // Taking the command out of the slot leaves null behind, so a second thread entering at the
      // same time builds its own command instead of overwriting parameters on this one.
      DbCommand cmd = Interlocked.Exchange(ref m_dropAllCommand, null)
        ?? CreateCommand("DELETE FROM [" + m_valueTable + "];");
      cmd.ExecuteNonQuery();
      // Puts the command back. If another thread returned its own command in the meantime, that
      // one comes back here and is disposed, so at most one command stays cached per slot.
      cmd = Interlocked.Exchange(ref m_dropAllCommand, cmd);
      if (null != cmd)
      {
        cmd.Dispose();
      }
    }

    /// <inheritdoc/>
    public void DropIntensityBasedValues()
    {
      // Deletes the values whose feature row has the IntensityBased bit set. Flags & bit equals
      // bit only when that bit is present, whatever other flags the feature carries.
      DbCommand cmd =
        Interlocked.Exchange(ref m_dropIntensityBasedCommand, null)
        ?? CreateCommand("DELETE FROM " + m_valueTable
            + " WHERE EXISTS"
            + "   (SELECT * FROM " + m_featureTable + " "
            + $"  WHERE Id=Feature_Id AND Flags&{(int)FeatureFlags.IntensityBased}={(int)FeatureFlags.IntensityBased});");
      cmd.ExecuteNonQuery();
      cmd = Interlocked.Exchange(ref m_dropIntensityBasedCommand, cmd);
      if (null != cmd)
      {
        cmd.Dispose();
      }
    }

    /// <inheritdoc/>
    public void DropPixelSizeBasedValues()
    {
      // Follows the same pattern as DropIntensityBasedValues but tests the PixelSizeBased bit, so
      // a feature with both bits loses its values in either call.
      DbCommand cmd = Interlocked.Exchange(ref m_dropPixelSizedBasedCommand, null)
        ?? CreateCommand("DELETE FROM " + m_valueTable
            + " WHERE EXISTS"
            + "   (SELECT * FROM " + m_featureTable + " "
            + $"  WHERE Id=Feature_Id AND Flags&{(int)FeatureFlags.PixelSizeBased}={(int)FeatureFlags.PixelSizeBased});");
      cmd.ExecuteNonQuery();
      cmd = Interlocked.Exchange(ref m_dropPixelSizedBasedCommand, cmd);
      if (null != cmd)
      {
        cmd.Dispose();
      }
    }

    /// <inheritdoc/>
    public long GetOrCreateFeatureId(ICachableFeatureDescriptor<IFeature> featureDescriptor)
    {
      DbCommand cmd = Interlocked.Exchange(ref m_getFeatureIdCommand, null);
      if (null == cmd)
      {
        // The SELECT returns the id whether the row was just inserted or already existed. When the
        // insert is ignored because of a conflicting row, that existing row keeps its old flags.
        cmd = CreateCommand(
          $"INSERT OR IGNORE INTO [{m_featureTable}] (Identifier, Flags) VALUES (@p0, @p1); " +
          $"SELECT Id FROM [{m_featureTable}] WHERE Identifier=@p0"
          );
        AddParam(cmd, "p0", DbType.String);
        AddParam(cmd, "p1", DbType.Int32);
      }
      // Example: a descriptor that is both intensity based and pixel-size based yields
      // IntensityBased | PixelSizeBased, which matches both Drop...BasedValues filters.
      FeatureFlags flags = FeatureFlags.None;
      if (featureDescriptor.IntensityBased)
      {
        flags |= FeatureFlags.IntensityBased;
      }

      if (featureDescriptor.PixelSizeBased)
      {
        flags |= FeatureFlags.PixelSizeBased;
      }

      // Parameters are addressed by position, matching the order in which AddParam added p0 and
      // p1.
      cmd.Parameters[0].Value = featureDescriptor.Id;
      cmd.Parameters[1].Value = (int)flags;
      // The insert produces no rows, so the scalar is the Id column from the SELECT, which SQLite
      // returns as an integer, hence the cast to long.
      long featureId = (long)cmd.ExecuteScalar();
      cmd = Interlocked.Exchange(ref m_getFeatureIdCommand, cmd);
      if (null != cmd)
      {
        cmd.Dispose();
      }
      return featureId;
    }

    /// <inheritdoc/>
    public void DropValuesForObjects(long[] objectIds)
    {
      DbCommand cmd = Interlocked.Exchange(ref m_removeObjectCommand, null);
      if (null == cmd)
      {
        cmd = CreateCommand("DELETE FROM [" + m_valueTable + "] WHERE ([Object_Id] = @p0);");
        AddParam(cmd, "p0", DbType.Int64);
      }
      // Runs once per id on the same prepared command. An empty array deletes nothing but still
      // leaves a prepared command in the slot.
      foreach (long lv in objectIds)
      {
        cmd.Parameters[0].Value = lv;
        cmd.ExecuteNonQuery();
      }
      cmd = Interlocked.Exchange(ref m_removeObjectCommand, cmd);
      if (null != cmd)
      {
        cmd.Dispose();
      }
    }

    /// <inheritdoc/>
    public void AddCacheEntry(long objectId, long featureId, byte[] value)
    {
      DbCommand cmd = Interlocked.Exchange(ref m_insertCommand, null);
      if (null == cmd)
      {
        // INSERT OR REPLACE removes any row that conflicts under the table's unique constraints
        // before inserting, so storing again for the same key overwrites the blob instead of
        // failing.
        cmd = CreateCommand(
          "INSERT OR REPLACE INTO [" + m_valueTable + "]([Object_Id],[Feature_Id],[Value]) VALUES(@p0,@p1,@p2);"
        );
        AddParam(cmd, "p0", DbType.Int64);
        AddParam(cmd, "p1", DbType.Int64);
        AddParam(cmd, "p2", DbType.Binary);
      }
      cmd.Parameters[0].Value = objectId;
      cmd.Parameters[1].Value = featureId;
      cmd.Parameters[2].Value = value;
      cmd.ExecuteNonQuery();
      cmd = Interlocked.Exchange(ref m_insertCommand, cmd);
      if (null != cmd)
      {
        cmd.Dispose();
      }
    }

    /// <inheritdoc/>
    public byte[] GetCachedValue(long objectId, long featureId)
    {
      DbCommand cmd = Interlocked.Exchange(ref m_queryCommand, null);
      if (null == cmd)
      {
        cmd = CreateCommand("SELECT [Value] FROM [" + m_valueTable + "] WHERE [Object_Id]=@p0 AND [Feature_Id]=@p1;");
        AddParam(cmd, "p0", DbType.Int64);
        AddParam(cmd, "p1", DbType.Int64);
      }
      cmd.Parameters[0].Value = objectId;
      cmd.Parameters[1].Value = featureId;
      // ExecuteScalar gives null when no row matches and DBNull when the stored Value is NULL. The
      // as-cast below turns both into null, so callers see null for a missing entry.
      object dbValue = cmd.ExecuteScalar();
      cmd = Interlocked.Exchange(ref m_queryCommand, cmd);
      if (null != cmd)
      {
        cmd.Dispose();
      }
      return dbValue as byte[];
    }

    /// <inheritdoc/>
    public void Dispose()
    {
      // Releases each command currently cached in a slot and clears the slot, leaving the
      // connection open for its owner.
      if (null != m_removeObjectCommand)
      {
        m_removeObjectCommand.Dispose();
        m_removeObjectCommand = null;
      }

      if (null != m_insertCommand)
      {
        m_insertCommand.Dispose();
        m_insertCommand = null;
      }

      if (null != m_queryCommand)
      {
        m_queryCommand.Dispose();
        m_queryCommand = null;
      }

      if (null != m_dropAllCommand)
      {
        m_dropAllCommand.Dispose();
        m_dropAllCommand = null;
      }

      if (null != m_dropIntensityBasedCommand)
      {
        m_dropIntensityBasedCommand.Dispose();
        m_dropIntensityBasedCommand = null;
      }

      if (null != m_dropPixelSizedBasedCommand)
      {
        m_dropPixelSizedBasedCommand.Dispose();
        m_dropPixelSizedBasedCommand = null;
      }

      if (null != m_getFeatureIdCommand)
      {
        m_getFeatureIdCommand.Dispose();
        m_getFeatureIdCommand = null;
      }
    }

    /// <summary>
    /// Prepares the statement right after setting its text. Callers then add parameters through
    /// AddParam and fill them by index.
    /// </summary>
    private DbCommand CreateCommand(string commandText)
    {
      DbCommand cmd = m_connection.CreateCommand();
      cmd.CommandType = CommandType.Text;
      cmd.CommandText = commandText;
      cmd.Prepare();
      return cmd;
    }

    /// <summary>
    /// Names are given without the @ prefix used in the SQL text, and parameters are appended in
    /// call order, which fixes the index each one is read by.
    /// </summary>
    private void AddParam(DbCommand cmd, string name, DbType type)
    {
      var param = cmd.CreateParameter();
      param.ParameterName = name;
      param.DbType = type;
      cmd.Parameters.Add(param);
    }

    private readonly DbConnection m_connection;
    private readonly string m_featureTable;
    private readonly string m_valueTable;
    private DbCommand m_removeObjectCommand;
    private DbCommand m_insertCommand;
    private DbCommand m_queryCommand;
    private DbCommand m_dropAllCommand;
    private DbCommand m_dropIntensityBasedCommand;
    private DbCommand m_dropPixelSizedBasedCommand;
    private DbCommand m_getFeatureIdCommand;
  }
}
