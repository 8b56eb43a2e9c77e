using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Services;

/// <summary>
/// Covariant in T, so a factory for a derived service can be used where a factory for its base type
/// is expected.
/// </summary>
public interface IFactoryService<out T> : IService
{
	#pragma warning disable CA1716
	/// <summary>
	/// Method for creating target service instances
	/// </summary>
	[return:System.Diagnostics.CodeAnalysis.NotNull]
	T CreateInstance();
	#pragma warning restore CA1716
}
