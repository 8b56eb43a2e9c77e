/*
 * Holds one trainer setup as a metadata id, a name and serialized JSON, and tracks whether it
 * still needs saving. LoadTrainerSetup first migrates the JSON and stores the migrated text back,
 * then deserializes it, logging any failure and returning null. SaveTrainerSetup re-serializes a
 * setup and marks the descriptor dirty only when the text changes, writing fields directly so no
 * PropertyChanged is raised there. Saved records the id that storage assigned and clears the dirty
 * flag once that id is valid.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using imagecore.metadata;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using calnera.objectstore.features;

namespace DeepLearningTrainer;

internal class DLTrainerSetupDescriptor
{
    private long m_metadataId;
    private string m_name;
    private string m_serializedTrainerSetup;
    private bool m_isDirty;

    public DLTrainerSetupDescriptor(string name)
    {
        // A new descriptor has no metadata id and no content, and stays dirty until it is saved.
        m_metadataId = MetadataEntry.INVALID_ID;
        m_name = name;
        m_serializedTrainerSetup = null;
        m_isDirty = true;
    }
    public DLTrainerSetupDescriptor(long metadataId, string name, string serializedTrainerSetup)
    {
        m_metadataId = metadataId;
        m_name = name;
        m_serializedTrainerSetup = serializedTrainerSetup;
        // A descriptor loaded from metadata starts clean.
        m_isDirty = false;
    }

    public bool IsDirty
    {
        get => m_isDirty;
        private set
        {
            if (m_isDirty != value)
            {
                m_isDirty = value;
                OnPropertyChanged();
            }
        }
    }
    public string Name
    {
        get => m_name;
        set
        {
            if (m_name != value)
            {
                m_name = value;
                OnPropertyChanged();
            }
        }
    }
    public long MetadataId
    {
        get => m_metadataId;
        private set
        {
            if (m_metadataId != value)
            {
                m_metadataId = value;
                OnPropertyChanged();
            }
        }
    }
    public string SerializedTrainerSetup => m_serializedTrainerSetup;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public void Saved(long metadataId)
    {
        MetadataId = metadataId;
        // The flag stays true when INVALID_ID is passed, so a failed save keeps the descriptor
        // pending.
        IsDirty = m_metadataId == MetadataEntry.INVALID_ID;
    }

    public DLTrainerSetup LoadTrainerSetup(Document doc)
    {
        if (m_serializedTrainerSetup is null)
            return null;

        try
        {
            // MigrateSetup replaces the stored text, so the FromJson call that follows reads the
            // migrated JSON; the order matters. A setup with a newer major version throws here and
            // ends up returning null.
            MigrateSetup(JObject.Parse(SerializedTrainerSetup), doc);

            return DLTrainerSetup.FromJson(SerializedTrainerSetup);
        }
        catch (Exception ex)
        {
            ILogger logger = LogManager.GetLogger(typeof(DLTrainerSetupDescriptor));
            logger.Error("Can not load trainer settings from XML", ex);
            return null;
        }
    }

    public void SaveTrainerSetup(DLTrainerSetup setup)
    {
        if (setup is null)
        {
            if (m_serializedTrainerSetup != null)
            {
                m_serializedTrainerSetup = null;
                // Fields are set directly, so listeners get no PropertyChanged for this change.
                m_isDirty = true;
            }
            return;
        }
        try
        {
            var serializedSetup = setup.ToJson();
            // Identical JSON leaves the name and dirty flag untouched.
            if (m_serializedTrainerSetup != serializedSetup)
            {
                m_serializedTrainerSetup = serializedSetup;
                m_name = setup.Title;
                m_isDirty = true;
            }
        }
        catch (Exception ex)
        {
            ILogger logger = LogManager.GetLogger(typeof(DLTrainerSetupDescriptor));
            logger.Error("Can not serialize trainer setup", ex);
            // After a serialization failure no stale text is kept, and the descriptor is marked
            // for saving.
            m_serializedTrainerSetup = null;
            m_isDirty = true;
        }
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    private void MigrateSetup(JObject setup, Document doc)
    {
        // A setup without "Version" is treated as 1.2.0. Its image scope key is looked up and
        // turned into a one-element numeric id list, which is empty if no image matches.
        if (setup["Version"] is null)
        {
            setup["Version"] ??= "1.2.0";
            IImage5D? link = doc.ImageContainer.GetImage((string)setup["CheckpointScopeId"]);
            long[] numericScopeId = link is null ? [] : [doc.GetObjectStoreFactory().GetScopeID(link).Value];
            // Note: it doesn't matter that FromObject uses the setter. We changed the JSON here and the setter is using another property.
            setup["ScopeNumericIds"] = JArray.FromObject(numericScopeId);
        }
        else if (Version.Parse((string)setup["Version"]).Major > Version.Parse("1.2.0").Major)
            throw new Exception("The trainer is not supported in the current version.");

        // The text is written back even when nothing changed, and the JSON formatting may differ
        // from the input.
        m_serializedTrainerSetup = setup.ToString();
    }
}
