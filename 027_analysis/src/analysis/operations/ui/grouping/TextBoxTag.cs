using calnera.analysisoperations.grouping;

namespace analysis.operations.ui.grouping
{
    /// <summary>
    /// Tag of a field of the group-definition panel: which group row it belongs to, which part of
    /// the group it edits, and whether the layout draws a connector to it.
    /// </summary>
    internal class TextBoxTag
    {
        public int Index { get; set; }

        public FeatureGroupingDefinition Definition { get; set; }

        public GroupDefinitionElement What { get; set; }

        public bool ToConnect { get; set; }
    }
}
