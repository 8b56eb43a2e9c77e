/*
 * Keeps a list of selectable object-tag inputs for a port in step with the pipeline.
 * UpdateFromPort queries the port's tags, and rebuilds the options only when the tag sequence
 * changed. It then restores the earlier selection by id, matching Id first and OriginalId second.
 * Options carry their operation name as a group when any operation supplies more than one tag.
 * Updating is above zero while an update runs.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.utils;
using Vision.Wpf.Controls;
using Zenlelio.Micro.SharedPatterns.Collections;

namespace analysis.operations.ui.coloc {
    internal class InputTagAdapter : PropertyChangedModel {
        private List<OptionItem<InputIdentifier>> m_tagInputs;
        private OptionItem<InputIdentifier> m_selectedInput;
        private IReadOnlyList<ObjectTagIdentifier> m_availableInputs;

        public List<OptionItem<InputIdentifier>> TagInputs {
            get {
                return m_tagInputs;
            }
            set {
                m_tagInputs = value;
                OnPropertyChanged(nameof(TagInputs));
            }
        }

        public OptionItem<InputIdentifier> SelectedInput {
            get {
                return m_selectedInput;
            }
            set {
                if (m_selectedInput != value) {
                    m_selectedInput = value;
                    OnPropertyChanged(nameof(SelectedInput));
                }
            }
        }

        public void UpdateFromPort(InputPort port) {
            Updating++;
            try {
                // Captured before any early return, so the selection can be restored after the
                // rebuild.
                var oldSelectedId = SelectedInput?.Value.Id;

                // Leaves the options untouched if the port, its owner or its pipeline is null. The
                // finally block still decrements Updating.
                if (port?.Owner?.Pipeline == null) { // pipeline was closed
                    return;
                }

                var newInputTags = StorageFactory.FindObjectTags(port).ToArray();
                // Compares element by element, in order. On the first call the null field is
                // compared with an empty list, so an empty tag set counts as unchanged and
                // TagInputs stays null.
                if (newInputTags.SequenceEqual(m_availableInputs ?? new List<ObjectTagIdentifier>())) {
                    return;
                }

                m_availableInputs = newInputTags.ToReadOnlyList();
                // The field is written directly so that TagInputs is notified once, before the
                // selection is set. If the old id is no longer found, the selection becomes null.
                m_tagInputs = GetAvailableTagInputs();
                var oldSelectedInput = GetInputByID(oldSelectedId, m_tagInputs);

                OnPropertyChanged(nameof(TagInputs));
                SelectedInput = oldSelectedInput;
            } finally {
                Updating--;
            }
        }

        /// <summary>
        /// Returns null for a null id or before any options have been loaded.
        /// </summary>
        public OptionItem<InputIdentifier> FindInputByID(string selectedID) {
            if (selectedID == null || TagInputs == null) {
                return null;
            }

            return GetInputByID(selectedID, TagInputs);
        }

        internal int Updating { get; set; }

        private List<OptionItem<InputIdentifier>> GetAvailableTagInputs() {
            List<OptionItem<InputIdentifier>> result = new List<OptionItem<InputIdentifier>>();

            if (m_availableInputs != null) {
                var groupedInputTags = from item in m_availableInputs
                                       group item by item.OperationName;

                // The choice applies to all items. Tags x and y from operations A and B are listed
                // flat by ShortName. Tags x and z from A plus y from B give all three a group key.
                bool useGroups = false;
                foreach (var group in groupedInputTags) {
                    if (group.Count() > 1) {
                        useGroups = true;
                    }
                }

                if (!useGroups) {
                    foreach (var groupEntry in groupedInputTags) {
                        var item = groupEntry.First();
                        result.Add(new OptionItem<InputIdentifier>() { Value = item, Name = item.ShortName, });
                    }
                } else {
                    foreach (var group in groupedInputTags) {
                        foreach (var item in group) {
                            result.Add(new OptionItem<InputIdentifier>() { Group = group.Key, Value = item, Name = item.ShortName, });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Searches the whole list for a matching Id before trying OriginalId, so a current Id
        /// match wins over an earlier OriginalId match. A null id or no match gives null.
        /// </summary>
        private static OptionItem<InputIdentifier> GetInputByID(string selectedID, List<OptionItem<InputIdentifier>> newInputTags) {
            if (selectedID == null) {
                return null;
            }

            foreach (var inputTag in newInputTags) {
                var foundItem = newInputTags.FirstOrDefault(item => item.Value.Id == selectedID);
                if (foundItem != null) {
                    return foundItem;
                }
            }

            foreach (var inputTag in newInputTags) {
                var foundItem = newInputTags.FirstOrDefault(item => item.Value.OriginalId == selectedID);
                if (foundItem != null) {
                    return foundItem;
                }
            }

            return null;
        }
    }
}
