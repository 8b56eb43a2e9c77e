/*
 * Names three compensation modes, numbered implicitly from zero: User, Calibration and InputImage.
 */
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[LocalizedEnum]
public enum CompensationMode
{
	User,
	Calibration,
	InputImage,
}
