/*
 * Lists pinhole shapes by implicit values, Other 0, Circular 1, Slit 2, under the PinholeGeometry
 * group key.
 */
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[LocalizedEnum(GroupKey = "PinholeGeometry", ResourcesType = typeof(Imaging.Resources.ResourceStrings))]
public enum PinholeGeometry
{
	Other,
	Circular,
	Slit,
}
