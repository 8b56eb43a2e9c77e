/*
 * Resolves stored feature definitions and builds typed set-value commands for them. GetDbFeature
 * looks a descriptor up by id, first in a cache owned by this helper, then in the store, and
 * creates the feature in the store when it is missing. GetSetValueCommand then finds a value by
 * name on that feature and converts the script value to that value's type.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.objectstore.commands;
using calnera.objectstore.features;

namespace calnera.objectstore.scripting
{
	class StoredFeatureHelper
	{
		private readonly ObjectStoreBase m_store;
		/// <summary>
		/// The cache is keyed by descriptor id and filled only after a lookup or create. Nothing
		/// removes entries, so a helper keeps the first version it loaded.
		/// </summary>
		readonly Dictionary<string, DbFeature> m_dbFeatures = new Dictionary<string, DbFeature>();

		public StoredFeatureHelper(ObjectStoreBase store)
		{
			this.m_store = store;
		}

		public DbFeature GetDbFeature(StoredFeatureDescriptor featureDescriptor)
		{
			DbFeature dbFeature;
			if (this.m_dbFeatures.TryGetValue(featureDescriptor.Id, out dbFeature))
				return dbFeature;

			using (var store = m_store.CreateObjectStore())
			using (var commands = store.CreateCommands())
			{
				dbFeature = commands.GetStoredFeature(featureDescriptor.Id);

				// If the store has no feature with this id, the descriptor's own definition is
				// written, and that same object is cached and returned.
				if (dbFeature == null)
				{
					dbFeature = featureDescriptor.AsDbFeature();
					commands.CreateStoredFeature(dbFeature);
				}
			}

			this.m_dbFeatures[featureDescriptor.Id] = dbFeature;
			return dbFeature;
		}

		public AbstractObjectStoreCommand GetSetValueCommand(Document m_document, DbFeature dbFeature, long objectId, string valueName, object value)
		{
			// Takes the first value whose name matches exactly; no match throws.
			DbFeatureValueInfo valueInfo = (from x in dbFeature.Values where x.Name == valueName select x).FirstOrDefault();
			if (valueInfo == null)
			{
				throw new System.Exception("Invalid value name '" + valueName + "'");
			}

			string featureId = dbFeature.Identifier;

			switch (valueInfo.FeatureValueType)
			{
				// Type 1 accepts an int directly. A long is narrowed only within int range, so 5L
				// becomes 5 while 3000000000L throws.
				case 1:
					int? intValue = value as int?;
					if (!intValue.HasValue)
					{
						long? longValue = value as long?;
						if (longValue.HasValue && longValue.Value <= int.MaxValue && longValue.Value >= int.MinValue)
						{
							intValue = (int)longValue.Value;
						}
						else
						{
							throw new System.Exception("Value for '" + valueName + "' must be int");
						}
					}
					var intCommand = new SetFeatureCommandInt32(m_document);
					intCommand.SetFeatureValue(featureId, valueInfo.Identifier, objectId, intValue.Value);
					return intCommand;
				// Type 2 accepts a long, or an int widened to long.
				case 2:
					long? lValue = value as long?;
					if (!lValue.HasValue)
					{
						int? iValue = value as int?;
						if (iValue.HasValue)
						{
							lValue = iValue.Value;
						}
						else
						{
							throw new System.Exception("Value for '" + valueName + "' must be long");
						}
					}
					var longCommand = new SetFeatureCommandInt64(m_document);
					longCommand.SetFeatureValue(featureId, valueInfo.Identifier, objectId, lValue.Value);
					return longCommand;
				// Type 3 needs a boxed double. An int or long is rejected here, unlike in the
				// integer cases.
				case 3:
					var dValue = value as double?;
					if (!dValue.HasValue)
					{
						throw new System.Exception("Value for '" + valueName + "' must be float");
					}
					var doubleCommand = new SetFeatureCommandDouble(m_document);
					doubleCommand.SetFeatureValue(featureId, valueInfo.Identifier, objectId, dValue.Value);
					return doubleCommand;
				// Type 4 converts with as string, so a non-string value becomes null instead of
				// throwing.
				case 4:
					var stringCommand = new SetFeatureCommandString(m_document);
					stringCommand.SetFeatureValue(featureId, valueInfo.Identifier, objectId, value as string);
					return stringCommand;
				// Any other value type yields null, so callers must handle a null command.
				default:
					return null;
			}
		}
	}
}
