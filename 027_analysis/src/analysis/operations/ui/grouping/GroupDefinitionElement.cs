/*
 * Names three group definition elements: start, end and name.
 */
#pragma warning disable CS1591

namespace analysis.operations.ui.grouping
{
    internal enum GroupDefinitionElement
    {
        Start,
        End,
        Name,
    }
}
