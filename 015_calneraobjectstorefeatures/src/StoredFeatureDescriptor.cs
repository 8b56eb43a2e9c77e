/*
 * Describes a feature whose values are read from the object store by object id rather than
 * computed. The constructor turns each parameter value into member info with its name, index, data
 * type and unit. CreateInstance finds the stored feature by identifier in the context and loads
 * each of its values for the object, in the store's order. It picks the loader by each value's
 * stored type. Renaming changes both the parameter and the descriptor name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.units;

namespace calnera.objectstore.features
{
	public class StoredFeatureDescriptor : FeatureDescriptor<StoredFeature>, ICustomFeatureDescriptor<StoredFeature>
	{
		private readonly StoredFeatureParameter m_parameter;

		public StoredFeatureDescriptor(StoredFeatureParameter parameter) : base(parameter.Identifier, parameter.Name, CreateFeatureInfos(parameter.Values))
		{
			Group = "Stored Values";
			m_parameter = parameter;
		}

		public DbFeature AsDbFeature()
		{
			return m_parameter.AsDbFeature();
		}

		public StoredFeatureParameter Parameter => m_parameter;

		string ICustomFeatureDescriptor<StoredFeature>.FactoryID => "calnera.objectstore.features.stored";
		bool ICustomFeatureDescriptor<StoredFeature>.CanRename => true;

		void ICustomFeatureDescriptor<StoredFeature>.Rename(string name)
		{
			// Both names are set so that the descriptor and the parameter it persists stay in
			// step.
			m_parameter.Name = name;
			Name = name;
		}

		CustomFeatureParameter ICustomFeatureDescriptor<StoredFeature>.Parameter => m_parameter;

		public override StoredFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
		{
			// Returns null when the context holds no stored feature with this identifier, so
			// callers must handle a null feature.
			var dbFeature = context.GetDbFeature(m_parameter.Identifier);

			if (dbFeature is null)
				return null;

			IObjectStoreCommands commands = context.GetCommands();
			return new StoredFeature(dbFeature.Values.Select(dbValueInfo => LoadValue(commands, objectId, dbValueInfo)).ToArray());
		}
		public override ObjectParts GetRequiredParts()
		{
			// Values come from the store by object id, so no object parts need to be loaded.
			return ObjectParts.None;
		}

		private IStoredFeatureDbValue LoadValue(IObjectStoreCommands commands, long objectId, DbFeatureValueInfo valueInfo)
		{
			var valueId = valueInfo.Id;
			// A null load result becomes 0 for Int32 and Int64 and NaN for Double, while a String
			// stays null; any other type gets the shared empty entry.
			switch (valueInfo.FeatureValueType)
			{
				case DbFeatureValueTypes.Int32:
					var i = commands.LoadFeatureInt32(objectId, valueId);
					return new StoredFeatureDbValueInt32(i ?? 0);
				case DbFeatureValueTypes.Int64:
					var l = commands.LoadFeatureInt64(objectId, valueId);
					return new StoredFeatureDbValueInt64(l ?? 0);
				case DbFeatureValueTypes.Double:
					var d = commands.LoadFeatureDouble(objectId, valueId);
					return new StoredFeatureDbValueDouble(d ?? double.NaN);
				case DbFeatureValueTypes.String:
					var s = commands.LoadFeatureString(objectId, valueId);
					return new StoredFeatureDbValueString(s);
				default:
					return EmptyStoredFeatureDbValue.NullEntry;
			}
		}

		private static MeasureInfo GetMeasureInfo(StoredFeatureParameterValue valueInfo)
		{
			// A numeric value whose unit name is not recognised counts as unitless, while a
			// non-numeric one keeps a null measure.
			MeasureInfo info = KnownMeasureInfos.FromName(valueInfo.Unit);
			if (info is null && ValueDataTypeUtil.IsNumeric(valueInfo.DataType))
			{
				info = KnownMeasureInfos.Unitless;
			}

			return info;
		}

		private static IReadOnlyList<FeatureMemberInfo> CreateFeatureInfos(StoredFeatureParameterValue[] values)
		{
			return values.Select((value, index) => new FeatureMemberInfo()
			{
				Description = value.Name,
				Index = index,
				MeasureInfo = GetMeasureInfo(value),
				Name = value.Name,
				ValueDataType = value.DataType
			}).ToList();
		}
	}
}
