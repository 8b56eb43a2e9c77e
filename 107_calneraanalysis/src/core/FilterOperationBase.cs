/*
 * Base for filter operations that split their input objects into two tagged groups. Configure
 * first runs the base configuration. It then declares two tags on output port 0: a required,
 * active result tag named after the operation, and an optional, inactive tag carrying the "not"
 * name. Both tags are limited to the object types the input tags carry. OnNameChanged keeps both
 * tag names in step with the operation name.
 */
using System.Collections.Generic;
using System.Linq;

using calnera.objectstore;
using System.Drawing;

namespace calnera.analysis.core
{
    public abstract class FilterOperationBase : ObjectSourceOperationBase
    {
        /// <summary>
        /// Set by Configure; stays null while configuration fails.
        /// </summary>
        protected ObjectTagIdentifier m_resultTag;
        protected ObjectTagIdentifier m_notResultTag;

        public FilterOperationBase(OperationDescriptor descriptor) : base(descriptor)
        {   
        }

        protected override ObjectOperationType OperationType { get { return ObjectOperationType.Custom; } }

        public override bool SupportsObjectNamePattern() { return false; }

        public override OperationResult Configure()
        {
            // Cleared first, so an error from base.Configure leaves no stale tags.
            m_resultTag = null;
            m_notResultTag = null;

            OperationResult result = base.Configure();
            if (result.IsError)
            {
                return result;
            }

            // create tags that are able to describe action of op 
            ObjectTagIdentifier inputTag = null;
            // Only a single input tag is used as the parent of the new tags; with no tags or
            // several, the tags are built without a parent.
            if (InputPorts[0].ObjectTags != null && InputPorts[0].ObjectTags.Length == 1)
            {
                inputTag = StorageFactory.GetObjectTagIdentifier(InputPorts[0], InputPorts[0].ObjectTags[0]);
            }
            ObjectTagIdentifierBuilder builder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);

            string not = NotName(Name);
            int[] outputTypes = GetOutputObjectTypes(0);

            if (inputTag == null)
            {
                m_resultTag = builder.AddNew(Name, outputTypes, ModificationColorModes, ColorMode.ORIGINAL, Color.Cyan, isOptional: false, isActive: true);
                m_notResultTag = builder.AddNew(not, outputTypes, ModificationColorModes, ColorMode.ORIGINAL, Color.Cyan, isOptional: true, isActive: false);
            }
            else
            {
                m_resultTag = builder.AddNew(Name, outputTypes, inputTag, ModificationColorModes, ColorMode.ORIGINAL, Color.Cyan, isOptional: false, isActive: true);
                m_notResultTag = builder.AddNew(not, outputTypes, inputTag, ModificationColorModes, ColorMode.ORIGINAL, Color.Cyan, isOptional: true, isActive: false);
            }
            // Replaces any tags already declared on the output extent.
            OutputPorts[0].Extent.ObjectTags = builder.ToArray();

            return result;
        }

        protected override int[] GetOutputObjectTypes(int index = 0)
        {
            // Without input tags, every object type may pass. Otherwise the result is the union,
            // without duplicates, of the types of all input tags that resolve.
            if (InputPorts[0].ObjectTags == null || InputPorts[0].ObjectTags.Length == 0)
            {
                return ObjectTypes.GetAll();
            }
            else
            {
                return StorageFactory.GetObjectTagIdentifiers(InputPorts[0], InputPorts[0].ObjectTags).Where(objTag => objTag != null).SelectMany(objTag => objTag.ObjectTypes).Distinct().ToArray();
            }
        }

        protected override void OnNameChanged(string oldValue, string newValue)
        {
            OutputPort outputPort = OutputPorts.FirstOrDefault();
            if (outputPort != null)
            {
                var updates = new Dictionary<string, string>()
                {
                    { oldValue, newValue },
                    { NotName(oldValue), NotName(newValue) }
                };
                // The pipeline is notified only when UpdateOutputs reports a change.
                if (outputPort.UpdateOutputs(updates))
                {
                    Pipeline?.NotifyOperationOutputsChanged(Adapter);
                }
            }
        }

        private static string NotName(string name)
        {
            // Example: "Large" gives "not Large", and an empty or null name gives "not".
            return string.IsNullOrEmpty(name) ? "not" : ("not " + name);
        }
    }
}
