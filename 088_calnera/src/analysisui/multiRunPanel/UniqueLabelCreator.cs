/*
 * UniqueLabelCreator hands out labels that are unique among those it has returned since the last
 * Reset. WellFieldPair ties a field view model to its well view model and joins their labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using calnera.analysisui.documents;

namespace calnera.analysisui.multiRunPanel
{
    internal class UniqueLabelCreator
    {
        private List<string> existingLabels = new List<string>();

        internal string CreateUniqueLabel(string proposedLabel)
        {
            if (string.IsNullOrWhiteSpace(proposedLabel))
            {
                proposedLabel = "Field";
            }

            var newLabel = proposedLabel;
            int counter = 1;
            // Blank input becomes "Field". With "A" and "A 1" already handed out, proposing "A"
            // tries "A 1" and then returns "A 2". The counter restarts at 1 on each call.
            while (existingLabels.Contains(newLabel))
            {
                newLabel = $"{proposedLabel} {counter}";
                ++counter;
            }

            existingLabels.Add(newLabel);
            return newLabel;
        }

        public void Reset()
        {
            existingLabels.Clear();
        }
    }


    internal class WellFieldPair
    {
        internal WellViewModel Well { get; }

        internal FieldViewModel Field { get; }

        internal WellFieldPair(WellViewModel well, FieldViewModel field)
        {
            Well = well;
            Field = field;
        }

        public string WellFieldLabel => Well.Label + " - " + Field.Label;
    }
}
