/*
 * Helpers for operation settings controls. They connect an input port to the most recent matching
 * outputs upstream, and give an object-source operation a colour distinct from the other object
 * sources in its pipeline.
 */
using System;
using System.Drawing;
using System.Linq;
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui
{
    public static class SettingsControlGeneralInitializations
    {

        /// <summary>
        /// Voxel ports connect to channels and every other storage type connects to object tags.
        /// Both are passed to SetConnection with true.
        /// </summary>
        public static void ConnectInputPort(InputPort port, int count = 1, int offset = 0)
        {
            if (port.StorageType == StorageType.Voxel)
            {
                var chs = FindVoxelOutput(port, count, offset);
                port.SetConnection(chs, true);
            }
            else
            {
                var objOps = FindObjectOutput(port, count, offset);
                port.SetConnection(objOps, true);
            }
        }

        private static InputId[] FindVoxelOutput(InputPort port, int count, int offset)
        {
            var chInIds = StorageFactory.FindLatestChannels(port).ToArray();
            // Count and offset are clamped so the window stays inside the list. For example, 5
            // channels with count 2 and offset 4 gives offset min(4, 3) = 3, which takes items 3
            // and 4.
            count = Math.Min(chInIds.Length, count);
            offset = Math.Min(offset, chInIds.Length - count);
            return chInIds.Skip(offset).Take(count)
                .Select(ch => {
                    // Compound pixel types connect through their first component rather than the
                    // whole channel.
                    if (ch.PixelType.Info() is ICompoundPixelTypeInformation compoundInfo)
                        return new InputId(ch.Id, compoundInfo.GetComponent(0));
                    else
                        return (InputId)ch;
                        })
                .ToArray();
        }

        private static InputId[] FindObjectOutput(InputPort port, int count, int offset)
        {
            // The tags are reversed before the window is taken, so offset counts from the end of
            // the order FindPrimaryObjectTags returns.
            var chInIds = StorageFactory.FindPrimaryObjectTags(port).Reverse().ToArray();
            count = Math.Min(chInIds.Length, count);
            offset = Math.Min(offset, chInIds.Length - count);
            return chInIds.Skip(offset).Take(count)
                .Select(ch => (InputId)ch)
                .ToArray();
        }

        public static void UpdateObjectColorSettings(OperationAdapter adapter, ColorMode colorMode = ColorMode.CUSTOM)
        {

            if (!(adapter.Operation is ObjectSourceOperation objSOp))
                return;

            // Collects the colours of the other object-source operations in the same pipeline. The
            // list is empty when the adapter has no pipeline.
            var usedColors = (adapter.Pipeline?.Items ?? Enumerable.Empty<OperationAdapter>())
                .Where(ada => ada.Operation != adapter.Operation && (ada.Operation is ObjectSourceOperation))
                .Select(ada => ada.Operation.GetPrimaryColor()).ToList();

            // In CUSTOM mode with no other object source, the colour is left unchanged. Otherwise
            // the next colour is assigned, and property and output change notifications are
            // raised.
            if (colorMode != ColorMode.CUSTOM || usedColors.Count > 0)
            {
                adapter.Operation.SetPrimaryColor(colorMode, 
                    calnera.objectstore.ExperimentObjectColors.GetNextColor(usedColors));

                adapter.Operation.NotifyPropertiesChanged();

                if (adapter.Pipeline != null)
                    adapter.Pipeline.NotifyOperationOutputsChanged(adapter);
            }
        }
    }
}
