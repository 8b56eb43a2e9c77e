/*
 * Base for operations that emit objects on their first output port. Configure copies the extent of
 * the pipeline's primary object port into that port, then sets its object tags, whose allowed
 * color modes and default mode depend on OperationType. CreateOutputStorages then attaches an
 * object storage built for that extent. Run is sealed: it creates object styles for the output
 * ports before handing off to RunCore in the derived class. Reset removes those styles before the
 * base reset. Renaming the operation renames its outputs and notifies the pipeline.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.design;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.analysis.core
{
    public abstract class ObjectSourceOperationBase : Operation, ObjectSourceOperation
    {
        /// <summary>
        /// Shared sets of color modes a tag may offer; this class uses only SourceColorModes,
        /// ModificationColorModes and NoneColorModes.
        /// </summary>
        public static readonly ColorMode[] NoneColorModes = new ColorMode[0];

        public static readonly ColorMode[] MultiClassColorModes = new ColorMode[]
        {
            ColorMode.CUSTOM
        };

        public static readonly ColorMode[] CustomColorModes = new ColorMode[]
        {
            ColorMode.CUSTOM
        };

        public static readonly ColorMode[] SourceColorModes = new ColorMode[]
        {
            ColorMode.CUSTOM,
            ColorMode.RANDOM
        };

        public static readonly ColorMode[] ModificationColorModes = new ColorMode[]
        {
            ColorMode.CUSTOM,
            ColorMode.ORIGINAL,
            ColorMode.RANDOM
        };

        public static readonly ColorMode[] TracingColorModes = new ColorMode[]
        {
            ColorMode.CUSTOM,
            ColorMode.RANDOM,
            ColorMode.BYCOMPONENT
        };

        public static readonly ColorMode[] TrackingColorModes = new ColorMode[]
        {
            ColorMode.CUSTOM,
            ColorMode.ORIGINAL,
            ColorMode.RANDOM,
            ColorMode.TRACK
        };

        protected string m_objectNamePattern;

        public ObjectSourceOperationBase(OperationDescriptor descriptor) : base(descriptor)
        {
            // The pattern is read from the preferences once, at construction, so later preference
            // changes leave an existing operation unchanged.
            m_objectNamePattern = AnalysisPreferences.Get().ObjectNamePattern;
        }

        [Scriptable]
        public virtual string ObjectNamePattern
        {
            get { return m_objectNamePattern; }
            set
            {
                // Assigning the current value again raises no PropertyChanged.
                if (m_objectNamePattern != value)
                {
                    m_objectNamePattern = value;
                    OnPropertyChanged(nameof(ObjectNamePattern));
                }
            }
        }

        public virtual bool SupportsObjectNamePattern()
        {
            return true;
        }

        protected virtual ColorMode DefaultOutputColorMode => ColorMode.CUSTOM;

        protected abstract ObjectOperationType OperationType { get; }

        public override void CreateOutputStorages()
        {
            // Depends on Configure having run first, since the storage is built from the extent
            // that Configure puts on the first output port.
            OutputPort outPort = OutputPorts[0];
            ObjectStorage objectStorage = StorageFactory.CreateObjectStorage(Adapter, null, outPort.Extent!);
            outPort.Storage = objectStorage;
        }

        public override OperationResult Configure()
        {
            // A base error returns here, before any port is touched.
            OperationResult result = base.Configure();
            if (result.IsError) return result;

            OutputPort? inPort = StorageFactory.FindPrimaryObjectPort(this.Adapter);
            // Objects come from the pipeline's primary object port; without that port or its
            // extent the configuration is rejected.
            if (inPort == null || inPort.Extent == null) return OperationResult.Error("Invalid pipeline configuration.");

            // The first output port's extent starts as a clone of the input extent, and the object
            // tags set below go onto it.
            OutputPorts[0].Extent = inPort.Extent.Clone();

            // In each case the tags come from a builder that gets one entry named after the
            // adapter, covering the types from GetOutputObjectTypes, with cyan as its color.
            // Sources offer SourceColorModes with DefaultOutputColorMode, modifications offer
            // ModificationColorModes defaulting to ORIGINAL, and Python scripts get no modes and
            // NONE. Any other type keeps the tags cloned from the input.
            switch (OperationType)
            {
                case ObjectOperationType.ObjectSource:
                    {
                        var objectTagIdentifierBuilder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);
                        objectTagIdentifierBuilder.AddNew(Adapter.Name, GetOutputObjectTypes(), SourceColorModes, DefaultOutputColorMode, System.Drawing.Color.Cyan, false, true);
                        OutputPorts[0].Extent!.ObjectTags = objectTagIdentifierBuilder.ToArray();
                        break;
                    }
                case ObjectOperationType.ObjectModification:
                    {
                        var objectTagIdentifierBuilder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);
                        objectTagIdentifierBuilder.AddNew(Adapter.Name, GetOutputObjectTypes(), ModificationColorModes, ColorMode.ORIGINAL, System.Drawing.Color.Cyan, false, true);
                        OutputPorts[0].Extent!.ObjectTags = objectTagIdentifierBuilder.ToArray();
                        break;
                    }
                case ObjectOperationType.PythonScript:
                    {
                        var objectTagIdentifierBuilder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);
                        objectTagIdentifierBuilder.AddNew(Adapter.Name, GetOutputObjectTypes(), NoneColorModes, ColorMode.NONE, System.Drawing.Color.Cyan, false, true);
                        OutputPorts[0].Extent!.ObjectTags = objectTagIdentifierBuilder.ToArray();
                        break;
                    }
            };
            return result;
        }

        protected override void OnNameChanged(string oldValue, string newValue)
        {
            // When the operation is renamed, outputs of the first port are remapped from the old
            // name to the new one, and the pipeline is notified only if UpdateOutputs reports a
            // change.
            OutputPort? outPort = OutputPorts.FirstOrDefault();
            if (outPort != null)
            {
                var map = new Dictionary<string, string>
            {
                { oldValue, newValue }
            };

                if (outPort.UpdateOutputs(map))
                {
                    Pipeline?.NotifyOperationOutputsChanged(Adapter);
                }
            }
        }

        /// <summary>
        /// By default every object type is offered; the index argument is ignored here.
        /// </summary>
        protected virtual int[] GetOutputObjectTypes(int index = 0) => ObjectTypes.GetAll();

        public sealed override OperationResult Run(IProgressMonitor monitor)
        {
            // Styles for the output objects are created before RunCore; because Run is sealed,
            // derived classes can't skip this step.
            AnalysisStyleRules.CreateObjectStyles(this.OutputPorts);

            return RunCore(monitor);
        }

        public override void Reset(bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            // Styles are removed before the base reset, the reverse of what Run sets up.
            AnalysisStyleRules.RemoveObjectStyles(this.OutputPorts);  
            
            base.Reset(revertChanges, saveChanges, monitor);
        }

        protected abstract OperationResult RunCore(IProgressMonitor monitor);
    }
}
