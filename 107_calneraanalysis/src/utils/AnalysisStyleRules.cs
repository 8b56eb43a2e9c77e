/*
 * Turns the color settings of each output port's object tags into style rules in the port's object
 * storage, and removes those rules again. CreateObjectStyles builds an ObjectStyle per tag from
 * its ColorMode. It attaches the style as a JSON rule to a tag found or created by name in the
 * storage scope, and records the new rule id on the tag. RemoveObjectStyles deletes every rule
 * whose recorded id is nonzero. Both raise a style-rule change for the storage document of each
 * processed port, after that port's commands object has been disposed.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;

using calnera.objectstore;
using calnera.objectstore.styles;

namespace calnera.analysis.utils
{
  public class AnalysisStyleRules
  {
    public static void CreateObjectStyles(IEnumerable<OutputPort> ports)
    {
      foreach (OutputPort output in ports)
      {
        // Ports without tags, or whose storage is not an ObjectStorage, are skipped and raise no
        // change event.
        if (output.Extent?.ObjectTags != null && output.Extent.ObjectTags.Any())
        {
          if (output.Storage is ObjectStorage storage)
          {
            using (var commands = storage.Factory.CreateCommands())
            {
              foreach (ObjectTagIdentifier tag in output.Extent.ObjectTags)
              {
                ObjectStyle? objectStyle = null;

                switch (tag.ColorMode)
                {
                  case ColorMode.RANDOM:
                    objectStyle = new ObjectStyle
                    {
                      DynamicColoring = new DynamicColoringOptions
                      {
                        Mode = ObjectColoringMode.Random
                      }
                    };
                    break;
                  case ColorMode.CUSTOM:
                    objectStyle = new ObjectStyle
                    {
                      Color = new StyleColor(tag.CustomColor.ToArgb())
                    };
                    break;
                  case ColorMode.TRACK:
                    objectStyle = new ObjectStyle
                    {
                      DynamicColoring = new DynamicColoringOptions
                      {
                        Mode = ObjectColoringMode.ParentLabels,
                        ParentType = (int)ObjectTagType.Track
                      }
                    };
                    break;
                  case ColorMode.BYCOMPONENT:
                    objectStyle = new ObjectStyle
                    {
                      DynamicColoring = new DynamicColoringOptions
                      {
                        Mode = ObjectColoringMode.ByComponent
                      }
                    };
                    break;
                  // An unknown color mode gets no rule; StyleRuleId 0 marks this, and
                  // RemoveObjectStyles skips tags whose id is 0.
                  default:
                    tag.StyleRuleId = 0;
                    continue;
                }

                // The style is tied to an object type only when the tag lists exactly one type and
                // that type is Track or Spot; otherwise ObjectType stays unset.
                if (tag.ObjectTypes != null && tag.ObjectTypes.Length == 1)
                {
                  var objectType = tag.ObjectTypes[0];
                  if (objectType == (int)ObjectTagType.Track || objectType == (int)ObjectTagType.Spot)
                  {
                    objectStyle.ObjectType = tag.ObjectTypes[0];
                  }
                }

                var objectTag = commands.FindCreateTag(tag.Name, storage.ScopeID);
                var rule = commands.InsertStyleRule(objectTag.Id, storage.ScopeID, objectStyle.ToJson());
                tag.StyleRuleId = rule.Id;
              }
            }
            AnalysisCore.Site.RaiseObjectStyleRuleChanged(storage.Document, true);
          }
        }
      }
    }

    public static void RemoveObjectStyles(IEnumerable<OutputPort> ports)
    {
      foreach (OutputPort output in ports)
      {
        // The storage is touched only when at least one tag holds a rule id.
        if (output.Extent?.ObjectTags != null && output.Extent.ObjectTags.Any(tag => tag.StyleRuleId != 0))
        {
          if (output.Storage is ObjectStorage storage)
          {
            using (var commands = storage.Factory.CreateCommands())
            {
              foreach (ObjectTagIdentifier tag in output.Extent.ObjectTags)
              {
                if (tag.StyleRuleId != 0)
                {
                  commands.RemoveStyleRule(tag.StyleRuleId);
                }
              }
            }
            AnalysisCore.Site.RaiseObjectStyleRuleChanged(storage.Document, true);
          }
        }
      }
    }
  }
}
