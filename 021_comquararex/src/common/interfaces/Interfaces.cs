using System;
using com.quararex.metadata;
using com.quararex.metadata.collections;

namespace com.quararex.common.interfaces
{
	/// <summary>Finds data shape definitions by name (a client or a thing).</summary>
	public interface IDataShapeDefinitionProvider
	{
		DataShapeDefinition getDataShapeDefinition(String name);
		DataShapeDefinitionCollection getDataShapeDefinitions();
	}

	/// <summary>An entity whose metadata (properties, services, events) is a thing shape.</summary>
	public interface IEntityDefinition
	{
		String getName();
		String getDescription();
		ThingShapeDefinition getMetadata();
	}
}
