/*
 * Turns rows from DbCommand results into store model objects through extension methods on
 * DbCommand. Each public Select method pairs a generic reader loop with a private factory that
 * reads columns strictly by position, so the SELECT column order must match the factory. The loops
 * are iterators: the command executes only when the result is enumerated, it executes again on
 * every enumeration, and the reader is disposed when enumeration ends. SelectNotNullIterator drops
 * rows whose factory returns null, which skips rows of unknown object or geometry types.
 */
using calnera.objectstore.geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace calnera.objectstore.sqlite.database
{
    internal static class SQLiteRawSqlQuery
    {
        public static IEnumerable<TraceLayout> SelectTraceLayout(this DbCommand command)
        {
            return SelectIterator(command, CreateTraceLayout);
        }

        public static IEnumerable<Geometry> SelectGeometry(this DbCommand command)
        {
            return SelectNotNullIterator(command, CreateGeometry);
        }

        public static IEnumerable<Mesh> SelectMesh(this DbCommand command)
        {
            return SelectIterator(command, CreateMesh);
        }

        public static IEnumerable<StorageObject> SelectObject(this DbCommand command)
        {
            return SelectNotNullIterator(command, CreateObject);
        }

        public static IEnumerable<StoredObjectStyle> SelectStyle(this DbCommand command)
        {
            return SelectNotNullIterator(command, CreateStyle);
        }

        public static IEnumerable<StyleRule> SelectStyleRule(this DbCommand command)
        {
            return SelectNotNullIterator(command, CreateStyleRule);
        }

        public static IEnumerable<ObjectTag> SelectTags(this DbCommand command)
        {
            return SelectIterator(command, CreateTag);
        }

        public static IEnumerable<TrackLayout> SelectTrackLayout(this DbCommand command)
        {
            return SelectIterator(command, CreateTrackLayout);
        }

        public static IEnumerable<long> SelectObjectId(this DbCommand command)
        {
            return SelectIterator(command, record =>
            {
                return record.GetInt64(0);
            });
        }

        public static IEnumerable<string?> SelectString(this DbCommand command)
        {
            return SelectIterator(command, record =>
            {
                return record.GetStringOrNull(0);
            });
        }

        public static IEnumerable<DbFeature> SelectDbFeature(this DbCommand command)
        {
            return SelectIterator(command, CreateDbFeature);
        }

        public static IEnumerable<DbFeatureValueInfo> SelectDbFeatureValueInfo(this DbCommand command)
        {
            return SelectIterator(command, CreateDbFeatureValueInfo);
        }



        /// <summary>
        /// Yields one selector result per row, null results included.
        /// </summary>
        public static IEnumerable<TResult> SelectIterator<TResult>(this DbCommand command, Func<IDataRecord, TResult> selector)
        {
            using (var reader = command.ExecuteReader())
            {
                foreach (IDataRecord record in reader)
                {
                    var result = selector(record);
                    yield return result;
                }
            }
        }

        public static IEnumerable<TResult> SelectNotNullIterator<TResult>(this DbCommand command, Func<IDataRecord, TResult> selector)
        {
            using (var reader = command.ExecuteReader())
            {
                foreach (IDataRecord record in reader)
                {
                    var result = selector(record);
                    if (result != null)
                    {
                        yield return result;
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the first row; with no rows it returns default(TResult), which is null for
        /// reference types and zero for numbers. Unlike the iterators, it executes as soon as it is
        /// called.
        /// </summary>
        public static TResult? SelectFirstOrDefault<TResult>(this DbCommand command, Func<IDataRecord, TResult> selector)
        {
            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    IDataRecord record = reader;
                    return selector(record);
                }
            }

            return default(TResult);
        }

        #region CreateType

        /// <summary>
        /// Expects the columns Id, Name, InternalScopeId and Data in that order; Name and Data may
        /// be NULL.
        /// </summary>
        private static ObjectTag CreateTag(IDataRecord record)
        {
            return new ObjectTag
            {
                Id = record.GetInt64(0),
                Name = record.GetStringOrNull(1),
                InternalScopeId = record.GetInt64(2),
                Data = record.GetStringOrNull(3)
            };
        }
        /// <summary>
        /// Columns are Id and a blob read through GetBytes, so an empty blob becomes null.
        /// </summary>
        private static TraceLayout CreateTraceLayout(IDataRecord record)
        {
            return new TraceLayout
            {
                Id = record.GetInt64(0),
                Data = GetBytes(record, 1)
            };
        }

        /// <summary>
        /// Expects Id, type, the six bounds X1, X2, Y1, Y2, Z1, Z2, then an optional blob, with Id
        /// and bounds narrowed from 64-bit to int. GeometryFactory picks the concrete type; when
        /// its result is null or not a Geometry, the as cast gives null and SelectGeometry skips
        /// the row.
        /// </summary>
        public static Geometry CreateGeometry(IDataRecord record)
        {
            var id = (int)record.GetInt64(0);
            var type = record.GetInt64(1);
            GeometryBounds bounds = new GeometryBounds
            {
                X1 = (int)record.GetInt64(2),
                X2 = (int)record.GetInt64(3),
                Y1 = (int)record.GetInt64(4),
                Y2 = (int)record.GetInt64(5),
                Z1 = (int)record.GetInt64(6),
                Z2 = (int)record.GetInt64(7)
            };
            byte[]? data = null;
            if (!record.IsDBNull(8))
            {
                var b = (byte[])record.GetValue(8);
                data = b;
            }
            return GeometryFactory.CreateOrDefault(id, type, bounds, data) as Geometry;
        }

        /// <summary>
        /// Identifier is required, while FactoryId, Name and Parameter map NULL to null.
        /// </summary>
        private static DbFeature CreateDbFeature(IDataRecord record)
        {
            return new DbFeature
            {
                Id = (int)record.GetInt64(0),
                Identifier = record.GetString(1),
                FactoryId = record.IsDBNull(2) ? null : record.GetString(2),
                Name = record.IsDBNull(3) ? null : record.GetString(3),
                Parameter = record.IsDBNull(4) ? null : record.GetString(4)
            };
        }

        /// <summary>
        /// FeatureValueType is narrowed to a byte and FeatureId to an int; Name and Unit may be
        /// NULL.
        /// </summary>
        private static DbFeatureValueInfo CreateDbFeatureValueInfo(IDataRecord record)
        {
            return new DbFeatureValueInfo
            {
                Id = (int)record.GetInt64(0),
                Identifier = record.GetString(1),
                Name = record.IsDBNull(2) ? null : record.GetString(2),
                Unit = record.IsDBNull(3) ? null : record.GetString(3),
                FeatureValueType = (byte)record.GetInt64(4),
                FeatureId = (int)record.GetInt64(5)
            };
        }

        /// <summary>
        /// Columns are Id, the four blobs Data, Transformation, Materials and Metadata, each read
        /// through GetBytes, then Flags as an int.
        /// </summary>
        private static Mesh CreateMesh(IDataRecord record)
        {
            return new Mesh
            {
                Id = record.GetInt64(0),
                Data = GetBytes(record, 1),
                Transformation = GetBytes(record, 2),
                Materials = GetBytes(record, 3),
                Metadata = GetBytes(record, 4),
                Flags = (int)record.GetInt64(5)
            };
        }

        /// <summary>
        /// Column 0 holds the type code and column 1 the Id; an unknown type code yields null, so
        /// the row is dropped.
        /// </summary>
        private static StorageObject? CreateObjectType(IDataRecord record)
        {
            var type = (int)record.GetInt64(0);
            var result = StorageObjectFactory.CreateOrDefault(type);
            if (result == null)
            {
                return null;
            }

            result.Id = record.GetInt64(1);

            return result;
        }

        private static StorageObject? CreateObject(IDataRecord record)
        {
            var result = CreateObjectType(record);
            if (result == null)
            {
                return null;
            }

            // Name in column 2 is assigned only when it is not NULL; otherwise the object keeps
            // its default.
            if (!record.IsDBNull(2))
            {
                result.Name = record.GetString(2);
            }

            // Columns 3 to 10 hold X1, X2, Y1, Y2, Z1, Z2, T1 and T2, each narrowed to int; column
            // 11 is the colour and column 12 the scope id.
            result.Bounds = new ObjectBounds
            {
                X1 = (int)record.GetInt64(3),
                X2 = (int)record.GetInt64(4),
                Y1 = (int)record.GetInt64(5),
                Y2 = (int)record.GetInt64(6),
                Z1 = (int)record.GetInt64(7),
                Z2 = (int)record.GetInt64(8),
                T1 = (int)record.GetInt64(9),
                T2 = (int)record.GetInt64(10)
            };

            result.Color = (int)record.GetInt64(11);
            result.InternalScopeId = record.GetInt64(12);

            return result;
        }


        /// <summary>
        /// Column 0 is the object Id and column 1 the style text, which may be NULL.
        /// </summary>
        private static StoredObjectStyle CreateStyle(IDataRecord record)
        {
            var objectId = record.GetInt64(0);

            string? style = null;
            if (!record.IsDBNull(1))
            {
                style = record.GetString(1);
            }

            return new StoredObjectStyle
            {
                ObjectId = objectId,
                Style = style
            };
        }

        /// <summary>
        /// Columns are rule Id, optional tag Id, order, scope id, style, and optionally a tag name.
        /// A tag object is built only when column 1 is not NULL, and it takes the rule's scope id.
        /// </summary>
        private static StyleRule CreateStyleRule(IDataRecord record)
        {
            var id = record.GetInt64(0);

            ObjectTag? tag = null;
            if (!record.IsDBNull(1))
            {
                tag = new ObjectTag
                {
                    Id = (int)record.GetInt64(1)
                };
            }

            var order = (int)record.GetInt64(2);
            var internalScopeId = record.GetInt64(3);

            if (tag != null)
            {
                tag.InternalScopeId = internalScopeId;
            }


            string? style = null;
            if (!record.IsDBNull(4))
            {
                style = record.GetString(4);
            }

            if(tag != null)
            {
                // Column 5 is read only when the query supplies it, so queries may leave out the
                // tag name.
                if (record.FieldCount > 5)
                if (!record.IsDBNull(5))
                {
                    tag.Name = record.GetString(5);
                }
            }

            return new StyleRule
            {
                Id = id,
                Tag = tag,
                Order = order,
                InternalScopeId = internalScopeId,
                Style = style
            };
        }

        private static TrackLayout CreateTrackLayout(IDataRecord record)
        {
            return new TrackLayout
            {
                Id = record.GetInt64(0),
                Data = GetBytes(record, 1)
            };
        }

        #endregion CreateType

        #region Helper

        /// <summary>
        /// Calling GetBytes with a null buffer returns the blob length, and the second call copies
        /// the data. NULL and zero-length blobs both give null; for example, a 16-byte blob gives
        /// length 16 and a 16-byte array.
        /// </summary>
        private static byte[]? GetBytes(IDataRecord record, int index)
        {
            if (record.IsDBNull(index))
            {
                return null;
            }

            var length = record.GetBytes(index, 0, null, 0, 0);
            if (length > 0)
            {
                var data = new byte[length];
                record.GetBytes(index, 0, data, 0, (int)length);
                return data;
            }

            return null;
        }
        #endregion Helper
    }
}
