/*
 * Translates old measurement feature names into current ones through a fixed table built once in
 * the static constructor. ChangeName returns the mapped name, or the input unchanged when it is
 * not in the table.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Graphics;

public static class MeasurementFeatureNameConverter
{
  static MeasurementFeatureNameConverter()
  {
    namelut = new Dictionary<string, string>();
    namelut.Add("Mean", "IntensityMean");
    namelut.Add("Std", "IntensityStd");
    namelut.Add("Minimum", "IntensityMinimum");
    namelut.Add("Maximum", "IntensityMaximum");
    namelut.Add("Class", "ClassID");
    namelut.Add("Count", "HoleCount");
    namelut.Add("FieldArea", "RegionsArea");
    namelut.Add("FieldArea1", "RegionsArea1");
    namelut.Add("FieldCount", "RegionsCount");
    namelut.Add("FieldDensMaximum", "RegionsIntensityMaximum");
    namelut.Add("FieldDensMean", "RegionsIntensityMean");
    namelut.Add("FieldDensMinimum", "RegionsIntensityMinimum");
    namelut.Add("FieldDensStd", "RegionsIntensityStd");
    namelut.Add("FieldAreaPercentage", "RegionsAreaPercentage");
    namelut.Add("FieldDensRange", "RegionsIntensityRange");
  }

  public static string ChangeName(string oldName)
  {
    // The dictionary uses the default ordinal, case-sensitive comparer, so a differently cased
    // name such as "mean" comes back as is.
    if (namelut.ContainsKey(oldName))
      return namelut[oldName];

    return oldName;
  }

  private static Dictionary<string, string> namelut;
}
