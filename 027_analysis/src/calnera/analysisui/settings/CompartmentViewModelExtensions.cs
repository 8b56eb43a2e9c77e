/*
 * Navigates the compartment view model's flat Inputs list as a tree and converts between that list
 * and a CompartmentNode hierarchy. The navigation helpers rely on depth-first order, where a
 * subtree is the run of following items with a greater Indent. Bulk updates turn off list-change
 * events, rebuild the list, and then call ResetBindings, so bound controls and the model's handler
 * see one reset instead of one event per item.
 */
using System.Collections.Generic;

using analysis.operations.ui.coloc;

using calnera.analysis.core;
using calnera.analysisoperations.coloc;

namespace calnera.analysisui.settings
{
    internal static class CompartmentViewModelExtensions
    {
        public static void UpdateAvailableInputsFromPort(this CompartmentViewModel model, InputPort port)
        {
            // Without a port whose owner belongs to a pipeline there is nothing to query, so both
            // lists stay as they are.
            if (port?.Owner?.Pipeline is null)
            {
                return;
            }

            var newInputs = StorageFactory.FindObjectTags(port).ToArray();

            // An unchanged tag list leaves both lists untouched and avoids resetting every
            // binding.
            if (newInputs.SequenceEqual(model.AvailableInputs))
            {
                return;
            }

            model.AvailableInputs.RaiseListChangedEvents = false;
            model.AvailableInputs.Clear();

            foreach (var input in newInputs)
            {
                model.AvailableInputs.Add(input);
            }

            model.AvailableInputs.RaiseListChangedEvents = true;
            model.AvailableInputs.ResetBindings();

            var indentedInputs = new List<int>();
            model.Inputs.RaiseListChangedEvents = false;
            int i = 0;

            foreach (var inputModel in model.Inputs)
            {
                // Each existing input is rematched by Id first and by OriginalId as a fallback; a
                // miss marks the item invalid but keeps its old Input.
                var newItem = model.AvailableInputs.FirstOrDefault(newItem => newItem.Id == inputModel.Input?.Id) ??
                              model.AvailableInputs.FirstOrDefault(newItem => newItem.OriginalId == inputModel.Input?.OriginalId);

                if (newItem is null)
                {
                    inputModel.IsValid = false;
                    i++;

                    continue;
                }

                inputModel.IsValid = true;

                // A renamed match is remembered by index, and its subtree's output names are
                // rebuilt only after events are switched back on.
                if (inputModel.Input?.Name != newItem.Name)
                {
                    indentedInputs.Add(i);
                }

                inputModel.Input = newItem;

                i++;
            }

            model.Inputs.RaiseListChangedEvents = true;
            model.Inputs.ResetBindings();

            foreach (int index in indentedInputs)
            {
                model.UpdateOutputNamesRecursively(index);
            }
        }

        public static void UpdateFromCompartmentHierarchy(this CompartmentViewModel model, CompartmentNode rootNode)
        {
            if (rootNode is null)
            {
                model.Inputs.Clear();

                return;
            }

            var flatList = rootNode.ToFlatList();
            // Existing items whose Input Id matches a node are reused, each at most once, so item
            // objects survive a reload. Other nodes get new items whose Input is looked up by Id
            // in AvailableInputs and may be null.
            var unusedModels = new List<CompartmentNodeItem>(model.Inputs);

            model.Inputs.RaiseListChangedEvents = false;
            model.Inputs.Clear();

            foreach (var input in flatList)
            {
                var inputItemModel = unusedModels.FirstOrDefault(inputItemModel => inputItemModel.Input?.Id == input.Input?.Id);

                if (inputItemModel is not null)
                {
                    unusedModels.Remove(inputItemModel);
                }
                else
                {
                    inputItemModel = new CompartmentNodeItem
                    {
                        Input = model.AvailableInputs?.FirstOrDefault(identifier => identifier.Id == input.Input?.Id),
                    };
                }

                inputItemModel.Settings = input.Settings;
                inputItemModel.Indent = input.GetDepth();

                model.Inputs.Add(inputItemModel);
            }

            model.Inputs.RaiseListChangedEvents = true;
            model.Inputs.ResetBindings();
        }

        public static CompartmentNode? GetCompartmentHierarchy(this CompartmentViewModel model)
        {
            CompartmentNode? root = null;
            
            var nodes = new CompartmentNode[model.Inputs.Count];

            for (int i = 0; i < model.Inputs.Count; i++)
            {
                var inputModel = model.Inputs[i];
                // A node is created for every item, but it joins the tree only if it has Indent 0
                // or a parent is found. If several items have Indent 0, the last one becomes the
                // returned root; an empty list returns null.
                var node = nodes[i] = new CompartmentNode
                {
                    Input = (InputId?)inputModel.Input,
                    Settings = inputModel.Settings,
                };

                if (inputModel.Indent == 0)
                {
                    root = node;
                    continue;
                }

                int parentIndex = findParentIndex(i);

                if (parentIndex >= 0)
                {
                    nodes[parentIndex].Add(node);
                }
            }

            return root;

            int findParentIndex(int index)
            {
                int indent = model.Inputs[index].Indent - 1;

                if (indent < 0)
                {
                    return -1;
                }

                // Scans backward for the nearest item exactly one level up and gives up as soon as
                // a shallower item appears. In A(0) B(1) C(2) D(1), D's search skips C and B and
                // returns A's index 0.
                for (int i = index - 1; i >= 0; i--)
                {
                    int actualIndent = model.Inputs[i].Indent;

                    if (actualIndent == indent)
                    {
                        return i;
                    }

                    if (actualIndent < indent)
                    {
                        return -1;
                    }
                }

                return -1;
            }
        }

        public static IEnumerable<string?> GetThisAndAncestorNames(this CompartmentViewModel model, int index)
        {
            int currentIndent = int.MaxValue;

            // Walks backward, yielding each item shallower than the last one yielded, starting
            // with this item, until the root level is reached. For E(2) in A(0) B(1) C(2) D(1)
            // E(2) it yields E, D, A.
            while (index >= 0 && currentIndent > 0)
            {
                var item = model.Inputs[index];

                if (item.Indent < currentIndent)
                {
                    yield return item.Input?.ShortName;
                    currentIndent = item.Indent;
                }

                index--;
            }
        }

        public static IEnumerable<CompartmentNodeItem> GetChildren(this CompartmentViewModel model, int index)
        {
            // Yields only items exactly one level deeper, stopping at the first item that is not
            // deeper.
            var item = model.Inputs[index];

            for (int i = index + 1; i < model.Inputs.Count; i++)
            {
                if (model.Inputs[i].Indent <= item.Indent)
                {
                    break;
                }

                if (model.Inputs[i].Indent == item.Indent + 1)
                {
                    yield return model.Inputs[i];
                }
            }
        }

        public static IEnumerable<int> GetThisAndDescendants(this CompartmentViewModel model, int index)
        {
            // The index itself comes first, then the contiguous deeper items. The stop test reads
            // item.Indent anew at each step of the lazy enumeration.
            yield return index;
            var item = model.Inputs[index];

            for (int i = index + 1; i < model.Inputs.Count; i++)
            {
                if (model.Inputs[i].Indent <= item.Indent)
                {
                    break;
                }

                yield return i;
            }
        }
    }
}
