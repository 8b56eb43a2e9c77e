/*
 * Undoable commands that set or clear one feature value on one stored object. A generic base holds
 * the flow, and typed subclasses store int, long, double or string values. Callers configure the
 * command with SetFeatureValue before execute. Execute resolves the feature and value identifiers
 * to a database id, captures the current value through GetValue, then writes the new value. Undo
 * and redo only call SetValue with the captured or the new value, reusing the database id found by
 * execute. A null value means the feature is removed rather than stored.
 */
using System;

using calnera.browser;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// Subclasses supply only GetValue and SetValue. Both read m_storageObjectId and m_valueDbId,
    /// so they can work only after execute has filled m_valueDbId.
    /// </summary>
    public abstract class SetFeatureCommand<ValueType> : AbstractObjectCommand
    {
        protected string m_featureId;
        protected string m_valueId;
        protected int m_valueDbId;
        protected long m_storageObjectId;
        protected ValueType m_newValue;
        /// <summary>
        /// Value read just before execute's write. It is null when the object had no stored value,
        /// which makes undo remove the feature instead of restoring one.
        /// </summary>
        protected ValueType m_oldValue;

        public SetFeatureCommand(Document document) :
            base(document)
        {
        }

        protected abstract ValueType GetValue(IObjectStoreCommands commands);
        protected abstract void SetValue(IObjectStoreCommands commands, ValueType newValue);

        /// <summary>
        /// Stores the target only; nothing touches the store until execute. Execute can still fail
        /// if the feature and value ids do not resolve.
        /// </summary>
        public void SetFeatureValue(string featureId, string valueId, long storageObjectId, ValueType value)
        {
            m_featureId = featureId;
            m_valueId = valueId;
            m_storageObjectId = storageObjectId;
            m_newValue = value;
        }

        public override bool execute()
        {
            using (var cmd = GetObjectStoreCommands())
            {
                DbFeatureValueInfo info = cmd.GetStoredFeatureValue(m_featureId, m_valueId);
                // An unknown feature/value pair returns false without changing the store or
                // raising a change event.
                if (info == null)
                    return false;

                m_valueDbId = info.Id;
                // The read must come before SetValue; otherwise the saved old value would already
                // be the new one.
                m_oldValue = GetValue(cmd);

                SetValue(cmd, m_newValue);
            }

            RaiseObjectChanged(m_storageObjectId);

            return true;
        }

        public override bool undo()
        {
            using (var cmd = GetObjectStoreCommands())
            {
                SetValue(cmd, m_oldValue);
            }

            RaiseObjectChanged(m_storageObjectId);

            return true;
        }

        public override bool redo()
        {
            using (var cmd = GetObjectStoreCommands())
            {
                SetValue(cmd, m_newValue);
            }
            RaiseObjectChanged(m_storageObjectId);

            return true;
        }

        public override string getDescription()
        {
            return "Set Feature Value";
        }
    }

    public class SetFeatureCommandInt32 : SetFeatureCommand<int?>
    {
        public SetFeatureCommandInt32(Document document) :
            base(document)
        {
        }

        protected override int? GetValue(IObjectStoreCommands commands)
        {
            return commands.LoadFeatureInt32(m_storageObjectId, m_valueDbId);
        }

        protected override void SetValue(IObjectStoreCommands commands, int? newValue)
        {
            // Null means absent. A null new value, for instance when undo restores an object that
            // had no value, removes the entry instead of writing a default such as 0. Each typed
            // subclass repeats this pattern.
            if (newValue.HasValue)
            {
                commands.SetFeatureInt32(m_storageObjectId, m_valueDbId, newValue.Value);
            }
            else
            {
                commands.RemoveFeatureInt32(m_storageObjectId, m_valueDbId);
            }
        }
    }

    public class SetFeatureCommandInt64 : SetFeatureCommand<long?>
    {
        public SetFeatureCommandInt64(Document document) :
            base(document)
        {
        }

        protected override long? GetValue(IObjectStoreCommands commands)
        {
            return commands.LoadFeatureInt64(m_storageObjectId, m_valueDbId);
        }

        protected override void SetValue(IObjectStoreCommands commands, long? newValue)
        {
            if (newValue.HasValue)
            {
                commands.SetFeatureInt64(m_storageObjectId, m_valueDbId, newValue.Value);
            }
            else
            {
                commands.RemoveFeatureInt64(m_storageObjectId, m_valueDbId);
            }
        }
    }

    public class SetFeatureCommandDouble : SetFeatureCommand<double?>
    {
        public SetFeatureCommandDouble(Document document) :
            base(document)
        {
        }

        protected override double? GetValue(IObjectStoreCommands commands)
        {
            return commands.LoadFeatureDouble(m_storageObjectId, m_valueDbId);
        }

        protected override void SetValue(IObjectStoreCommands commands, double? newValue)
        {
            if (newValue.HasValue)
            {
                commands.SetFeatureDouble(m_storageObjectId, m_valueDbId, newValue.Value);
            }
            else
            {
                commands.RemoveFeatureDouble(m_storageObjectId, m_valueDbId);
            }
        }
    }

    public class SetFeatureCommandString : SetFeatureCommand<string>
    {
        public SetFeatureCommandString(Document document) :
            base(document)
        {
        }

        protected override string GetValue(IObjectStoreCommands commands)
        {
            return commands.LoadFeatureString(m_storageObjectId, m_valueDbId);
        }

        protected override void SetValue(IObjectStoreCommands commands, string newValue)
        {
            if (newValue != null)
            {
                commands.SetFeatureString(m_storageObjectId, m_valueDbId, newValue);
            }
            else
            {
                commands.RemoveFeatureString(m_storageObjectId, m_valueDbId);
            }
        }
    }
}
