/*
 * Localized image dimensions; each letter's value is its character code, so (ImageDimension)'Z' is
 * Z (90), while Invalid is -1 and None is 0.
 */
using global::System;
using global::System.ComponentModel;
using global::System.Reflection;
using global::System.Resources;
using global::Zenlelio.Micro.Imaging;
using global::Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Imaging
{
	[global::Zenlelio.Micro.Reflection.LocalizedEnumAttribute()]
	public enum ImageDimension
	{
		Invalid = -1,
		None = 0,
		X = 88,
		Y = 89,
		Z = 90,
		C = 67,
		T = 84,
		R = 82,
		S = 83,
		I = 73,
		B = 66,
		M = 77,
		H = 72,
		V = 86
	}
}
