using System;
using com.quararex.types.collections;

namespace com.quararex.metadata
{
	/// <summary>A definition that carries aspects (name/value settings such as isAsync, dataShape).</summary>
	public interface IAspectContainer
	{
		AspectCollection getAspects();
		void setAspects(AspectCollection aspects);
	}

	/// <summary>A definition that has a category.</summary>
	public interface ICategorizedObject
	{
		String getCategory();
		void setCategory(String category);
	}
}
