/*
 * Base for undoable commands that create one stored object. A subclass builds the object in
 * CreateObject, and execute then applies the scope, a numbered name suffix, filter tags and color
 * before inserting the object through an ObjectStoreUpdater. OnObjectCreated records the inserted
 * object's Id in m_createdId. That field is the only success signal that execute, undo and redo
 * check, and 0 means nothing was created. Undo and redo do not delete or recreate the row; they
 * toggle its deleted flag, then raise added or removed events and tag-changed events on the
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using calnera.browser;

using calnera.objectstore.util;

namespace calnera.objectstore.commands
{
    public abstract class AbstractCreateObjectCommand : AbstractObjectCommand
    {
        /// <summary>
        /// Null or empty means no tags are added, and the tag-changed events are then raised with
        /// false.
        /// </summary>
        private String[] m_tagsToAdd;
        protected Int64 m_createdId;
        protected ScopeID? m_scopeId;
        protected String m_nameSuffixFormat;

        protected abstract StorageObject CreateObject(IObjectStoreCommands commands);

        public StorageObject CreatedStorageObject { get; private set; }
        public Boolean AddSuffix { get; set; } = true;

        public AbstractCreateObjectCommand(Document document) : base(document)
        {
            m_createdId = 0;
            // Number 7 gives " #007"; numbers above 999 just use more digits, so 1234 gives "
            // #1234".
            m_nameSuffixFormat = " #{0:D3}";
        }

        public String FilterTag
        {
            set
            {
                // Replaces any earlier list, including one set through FilterTags, with this
                // single tag.
                m_tagsToAdd = new String[] { value };
            }
        }

        public String[] FilterTags
        {
            get
            {
                return m_tagsToAdd;
            }
            set
            {
                m_tagsToAdd = value;
            }
        }

        public Int32 Color { get; set; }

        public void SetScope(ScopeID scopeId)
        {
            m_scopeId = scopeId;
        }

        public override bool execute()
        {
            try
            {
                // Its Boolean result is ignored; success is read from m_createdId instead, which
                // stays 0 if CreateObject returned null.
                CoreExecute();
            }
            catch (Exception e)
            {
                LogManager.GetLogger(typeof(AbstractCreateObjectCommand)).Error("execute() failed", e);
                // Discards an Id that may have been set before the failure, so no events are
                // raised and execute reports false.
                m_createdId = 0;
            }

            if (m_createdId != 0)
            {
                RaiseObjectAdded(m_createdId);
                RaiseTagsChanged(m_tagsToAdd != null && m_tagsToAdd.Length > 0);
            }
            return m_createdId != 0;
        }

        private bool CoreExecute()
        {
            using (var commands = GetObjectStoreCommands())
            {
                var storageObject = CreateObject(commands);
                if (storageObject == null)
                {
                    return false;
                }

                // The scope is set before tagging because FindCreateTag looks tags up in the
                // object's scope.
                if (m_scopeId.HasValue)
                {
                    storageObject.ScopeID = m_scopeId.Value;
                }
                // The counter advances for the numeric type even when AddSuffix is off, so numbers
                // can be skipped in names.
                var nameNumber = ObjectNumberCache.Next(storageObject.NumericTypeId);
                var nameSuffix = String.Format(m_nameSuffixFormat, nameNumber);
                ApplyNameSuffix(storageObject, nameSuffix);
                AddFilterTag(commands, storageObject);
                // Overwrites whatever color CreateObject set; Color is 0 if it was never assigned.
                storageObject.Color = this.Color;

                using (var updater = new ObjectStoreUpdater(commands))
                {
                    updater.InsertObject(storageObject);
                    // Runs after InsertObject, so the Id read there is the one the insert
                    // produced.
                    OnObjectCreated(storageObject);
                }
            }
            return true;
        }

        public override bool undo()
        {
            if (m_createdId == 0)
            {
                return false;
            }

            using (var commands = GetObjectStoreCommands())
            {
                // Marks the object deleted rather than removing it, so redo can restore the same
                // Id.
                commands.SetDeletedObjects(true, m_createdId);
            }
            if (m_createdId != 0)
            {
                RaiseObjectRemoved(m_createdId);
                RaiseTagsChanged(m_tagsToAdd != null && m_tagsToAdd.Length > 0);
            }
            return true;
        }

        public override bool redo()
        {
            if (m_createdId == 0)
            {
                return false;
            }

            using (var commands = GetObjectStoreCommands())
            {
                commands.SetDeletedObjects(false, m_createdId);
            }
            RaiseObjectAdded(m_createdId);
            RaiseTagsChanged(m_tagsToAdd != null && m_tagsToAdd.Length > 0);
            return m_createdId != 0;
        }

        public virtual Int64 CreatedObjectId
        {
            get { return m_createdId; }
        }

        virtual protected void ApplyNameSuffix(StorageObject model, String nameSuffix)
        {
            if (AddSuffix)
            {
                model.Name = model.Name + nameSuffix;
            }
        }

        protected void AddFilterTag(IObjectStoreCommands commands, StorageObject model)
        {
            if (m_tagsToAdd == null || m_tagsToAdd.Length == 0)
            {
                return;
            }
            if (model.Tags == null)
            {
                model.Tags = new List<ObjectTag>();
            }

            // Skips null or empty names and names already on the model, and looks up each
            // remaining name once; for ["a", "a", ""] on a model with no tags, only "a" is looked
            // up.
            foreach (var tag in m_tagsToAdd.Where(t => !String.IsNullOrEmpty(t)).Except(model.Tags.Select(t => t.Name)).Distinct())
            {
                var objectTag = commands.FindCreateTag(tag, model.ScopeID);
                model.Tags.Add(objectTag);
            }
        }

        virtual protected void OnObjectCreated(StorageObject storageObject)
        {
            // An override that skips this leaves m_createdId at 0, and execute then reports
            // failure.
            m_createdId = storageObject.Id;
            CreatedStorageObject = storageObject;
        }
    }
}
