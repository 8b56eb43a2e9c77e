/*
 * Registers the current "Import Document Objects" operation, which shares
 * ImportObjectOperationBase with the deprecated variant but starts from non-legacy default
 * settings. Its one scriptable property exposes the output tag filter as a comma-separated string.
 * LoadJsonSettings replaces the whole settings object, starting from the same default factory.
 */
namespace calnera.analysisoperations.import
{
    using System;
    using System.Linq;
    using analysis.core;
    using analysis.design;
    using objectstore;

    [Operation("calnera.analysis.import.ImportDocumentObjects", Name = "Import Document Objects",
        CategoryId = "operation.category.segmentation", HelpId = 1013)]
    public class ImportObjectOperation : ImportObjectOperationBase
    {
        public ImportObjectOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            m_settings = ImportObjectSettings.CreateDefault();
        }

        #region Scriptable Properties

        [Scriptable(Name = "Filter by Tag")]
        public string TagsForOutputAsString
        {
            // A null filter reads as ""; ["x", "y"] reads as "x, y", which the setter parses back
            // to the same list.
            get => m_settings.TagsForOutput == null ? string.Empty : string.Join(", ", m_settings.TagsForOutput);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    // Clearing the text sets the filter to null, not to an empty array.
                    TagsForOutput = null;
                    return;
                }
                // Empty entries are dropped before and after trimming, so an entry of only
                // spaces gives no tag.
                TagsForOutput = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(str => str.Trim()).Where(str => str.Length > 0).ToArray();
            }
        }

        #endregion

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            m_settings = LoadJsonSettings(json, errorHandler, ImportObjectSettings.CreateDefault);
        }
    }
}
