/*
 * Declares a sealed attribute with no members that can be applied to any target and is itself
 * marked with this same attribute.
 */
namespace Zenlelio.Micro.SharedPatterns;

[AttributeUsage(AttributeTargets.All)]
[Experimental]
public sealed class ExperimentalAttribute : Attribute
{
}
