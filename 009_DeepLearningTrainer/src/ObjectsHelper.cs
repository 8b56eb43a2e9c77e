/*
 * Works with trainer annotations in the object store, where each training class is a tag
 * "training/class". The query methods select region objects that carry both the shared trainer tag
 * and one class tag. The style methods turn a class into a style rule for one scope, taking the
 * color from the class and the z-index from the class position. The converter uses these tags both
 * to find images with objects and to restore class styles.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using AITrainings;
using DeepLearningTrainer.data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DeepLearningTrainer;

internal static class ObjectsHelper
{
    /// <summary>
    /// Queries use AllTags mode, so an object must carry this tag as well as its class tag to be
    /// counted.
    /// </summary>
    public const string Tag_DLTrainer = "DL Trainer";

    /// <summary>
    /// For example, "Cells" and "Nucleus" give "Cells/Nucleus"; this must stay in step with
    /// GetClassTageNamesForTraining.
    /// </summary>
    public static string GetClassTagName(string trainingName, string className)
    {
        return trainingName + "/" + className;
    }
    public static string[] GetClassTageNamesForTraining(string trainingName, string[] classNames)
    {
        List<string> classTags = new List<string>();
        foreach (string className in classNames)
        {
            classTags.Add(trainingName + "/" + className);
        }
        return classTags.ToArray();
    }

    /// <summary>
    /// Same filter as GetObjectCountForClass, but it loads the objects with the requested parts
    /// instead of counting them.
    /// </summary>
    public static IEnumerable<ObjectInfo> GetObjectsForClass(IObjectStore store, ScopeID scopeID, string classTag, ObjectParts parts, SelectionBounds? bounds = null)
    {
        Selection selection = new Selection();
        selection.SetScope(scopeID);
        selection.SetParts(parts);
        selection.SetBounds(bounds);
        selection.TagMode = TagSelectionMode.AllTags;
        selection.ObjectTypes = [(int)ObjectType.Region];
        selection.SetTags([Tag_DLTrainer, classTag]);

        return store.LoadObjects(selection);
    }

    public static int GetObjectCountForClass(IObjectStore store, ScopeID scopeID, string classTag, SelectionBounds? bounds = null)
    {
        Selection selection = new Selection();
        selection.SetScope(scopeID);
        selection.SetBounds(bounds);
        selection.TagMode = TagSelectionMode.AllTags;
        selection.ObjectTypes = [(int)ObjectType.Region];
        selection.SetTags([Tag_DLTrainer, classTag]);

        return store.GetObjectCount(selection);
    }

    /// <summary>
    /// Returns true at the first class with any objects and false for an empty class list.
    /// </summary>
    public static bool HasObjectForTrainingInScope(IObjectStore store, IImage5D image, string trainingName, string[] classNames)
    {
        string[] classTageNames = GetClassTageNamesForTraining(trainingName, classNames);
        ScopeID scopeId = store.GetScopeID(image);

        foreach (string classTagName in classTageNames)
        {
            if (GetObjectCountForClass(store, scopeId, classTagName) > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null when there are no scopes. Scopes form the outer loop, so 2 scopes and 3 classes
    /// give 6 rules with z-indices 0, 1, 2, 0, 1, 2.
    /// </summary>
    public static StyleRule[] CreateStyleRules(TrainerClassViewModel[] classViewModels, string trainingTitle, ScopeID[] scopeIds)
    {
        if (scopeIds is null)
            return null;

        var styleRules = new List<StyleRule>();
        foreach (ScopeID scopeId in scopeIds)
        {
            for (int i = 0; i < classViewModels.Length; i++)
            {
                styleRules.Add(CreateStyleRule(trainingTitle, classViewModels[i], i, scopeId));
            }
        }
        return styleRules.ToArray();
    }

    public static StyleRule[] CreateStyleRules(TrainerViewModel viewModel)
    {
        return CreateStyleRules(viewModel.Classes.ToArray(), viewModel.Title, viewModel.GetTrainingScopeIds());
    }

    public static StyleRule CreateStyleRule(string trainingTitle, TrainerClassViewModel viewModel, int index, ScopeID scopeId)
    {
        var tagName = GetClassTagName(trainingTitle, viewModel.Name);
        return new StyleRule
        {
            ScopeID = scopeId,
            Tag = new ObjectTag { Name = tagName, ScopeID = scopeId },
            Style = CreateObjectStyle(viewModel, index).ToJson(),
        };
    }
    /// <summary>
    /// Keeps the rule's scope and its old z-index, and refreshes only the tag name and color; a
    /// null rule is returned as null.
    /// </summary>
    public static StyleRule UpdateStyleRule(StyleRule styleRule, string trainingTitle, TrainerClassViewModel viewModel)
    {
        if (styleRule is not null)
        {
            var scopeId = styleRule.ScopeID;
            var oldStyle = calnera.objectstore.styles.ObjectStyle.SafeFromJson(styleRule.Style);
            var tagName = GetClassTagName(trainingTitle, viewModel.Name);
            styleRule.Tag = new ObjectTag { Name = tagName, ScopeID = scopeId };
            styleRule.Style = CreateObjectStyle(viewModel, oldStyle.ZIndex).ToJson();
        }

        return styleRule;
    }

    public static calnera.objectstore.styles.ObjectStyle CreateObjectStyle(TrainerClassViewModel classViewModel, int classIndex)
    {
        return new calnera.objectstore.styles.ObjectStyle
        {
            ZIndex = classIndex,
            Color = ConvertColor(classViewModel.Color),
        };
    }

    public static void UpdateObjectStyle(calnera.objectstore.styles.ObjectStyle objectStyle, TrainerClassViewModel classViewModel, int classIndex)
    {
        objectStyle.ZIndex = classIndex;
        objectStyle.Color = ConvertColor(classViewModel.Color);
    }

    public static calnera.objectstore.styles.StyleColor ConvertColor(Color color)
    {
        // Packs the WPF color into a single ARGB integer, keeping alpha.
        return new calnera.objectstore.styles.StyleColor(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).ToArgb());
    }

    /// <summary>
    /// Takes a color from the object store's classification palette by index.
    /// </summary>
    public static Color GetClassificationColor(int index)
    {
        System.Drawing.Color color = System.Drawing.Color.FromArgb(calnera.objectstore.ClassificationColors.GetColor(index));
        return Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
