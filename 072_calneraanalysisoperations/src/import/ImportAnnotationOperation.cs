/*
 * Registers a deprecated "Import Document Objects" operation under its own legacy id and runs the
 * import logic of ImportObjectOperationBase with legacy default settings. Two scriptable
 * properties map onto the shared settings object: one sets whether tags are copied, the other
 * takes a comma-separated list of tags to remove. Configure turns a successful base result into a
 * deprecation warning, and every object type is offered as output.
 */
using System;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.objectstore;

namespace calnera.analysisoperations.import
{
    [Operation("calnera.analysis.store.ImportAnnotation", Name = "Import Document Objects",
        CategoryId = "operation.category.segmentation", IsDeprecatedOperation = true, HelpId = 1013)]
    public class ImportAnnotationOperation : ImportObjectOperationBase, IDeprecatedOperation
    {
        public const string DeprecatedId = "calnera.analysis.store.ImportAnnotation";

        public ImportAnnotationOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            // The same legacy factory is passed to LoadJsonSettings below, so both the constructor
            // and JSON loading start from legacy defaults.
            m_settings = ImportObjectSettings.CreateLegacyDefault();
        }

        protected override bool UseLegacy => true;

        #region Scriptable Properties

        [Scriptable(Name = "Preserve tags on import")]
        public bool CopyTags
        {
            get => m_settings.CopyTags;
            set
            {
                // A change notification is raised only when the value really differs.
                if (value != CopyTags)
                {
                    m_settings.CopyTags = value;
                    OnPropertyChanged(nameof(CopyTags));
                }
            }
        }

        [Scriptable(Name = "Remove tags")]
        public string TagsToRemoveAsString
        {
            // A null list reads as an empty string, and the tags are joined with ", ", so "a, b"
            // parses back to ["a", "b"] in the setter.
            get => m_settings.TagsToRemove == null ? string.Empty : string.Join(", ", m_settings.TagsToRemove);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    // Blank or whitespace-only input sets the list to null, not to an empty array,
                    // which matches the getter's null case.
                    TagsToRemove = null;
                    return;
                }
                TagsToRemove = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(str => str.Trim()).Where(str => str.Length > 0).ToArray();
            }
        }

        #endregion

        #region IDeprecatedOperation implementation

        public bool IsDeprecated => true;

        public bool IsUnsupported => false;

        #endregion
        

        public override OperationResult Configure()
        {
            var result = base.Configure();
            // IsDeprecated is always true, so any OK result becomes a warning, and a failing
            // result is returned as it is.
            if (result.IsOk && IsDeprecated)
                return OperationResult.Warning(DeprecatedWarning);
            return result;
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            m_settings = LoadJsonSettings(json, errorHandler, ImportObjectSettings.CreateLegacyDefault);
        }

        protected override int[] GetOutputObjectTypes(int index = 0)
        {
            // The index is ignored.
            return ObjectTypes.GetAll();
        }
    }
}
