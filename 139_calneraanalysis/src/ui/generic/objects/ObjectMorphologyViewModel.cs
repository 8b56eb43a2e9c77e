/*
 * Builds the settings panel for an object morphology operation. Each operation setting is wrapped
 * in a property model, edits made in those models are written back to the operation, and the
 * models are refreshed from the operation when it changes. The constructor creates the preview and
 * tools adapters and then calls InitializeProperties, which builds every model, wires its handler
 * and registers them all as Items. Whether most controls are visible depends on the selected
 * method, so the method handler and OperationChanged both recompute visibility from the same
 * checks. The inclusion size is shown as an area when the work is done plane-wise and as a volume
 * otherwise.
 */
using System;
using calnera.analysis.core;
using calnera.analysis.objectmodification.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.objectstore.regionmask;

namespace calnera.analysis.ui.generic.objects
{
    /// <summary>
    /// Binds an ObjectMorphologyOperation to editable property models, keeping the models and the
    /// operation in step in both directions.
    /// </summary>
    internal class ObjectMorphologyViewModel : GenericViewModelBase<ObjectMorphologyOperation>
    {
        /// <summary>
        /// Method choices paired with display labels; FindMatchingOrFirst is used to pick the entry
        /// for the operation's current Method.
        /// </summary>
        private static readonly OptionItem<AdvancedObjectModification>[] Modifications =
        [
            new () {Value = AdvancedObjectModification.FillInclusions,    Name = "Fill inclusions"},
            new () {Value = AdvancedObjectModification.ExtractInclusions, Name = "Extract inclusions"},
            new () {Value = AdvancedObjectModification.DilateObjects,            Name = "Dilate objects"},
            new () {Value = AdvancedObjectModification.ErodeObjects,             Name = "Erode objects"},
            new () {Value = AdvancedObjectModification.CloseObjects,             Name = "Close objects"},
            new () {Value = AdvancedObjectModification.OpenObjects,              Name = "Open object"},
            new () {Value = AdvancedObjectModification.ExtractSkeleton,   Name = "Extract skeletons"},
        ];

        /// <summary>
        /// Filter choices for inclusion size; choosing All disables the size field, both when the
        /// size field is built and in the filter handler.
        /// </summary>
        private static readonly OptionItem<InclusionSizeFilter>[] InclusionFilters =
        [
            new () {Value = InclusionSizeFilter.All,          Name = "All"},
            new () {Value = InclusionSizeFilter.Below, Name = "<="},
            new () {Value = InclusionSizeFilter.Above, Name = ">="},
        ];

        /// <summary>
        /// Structuring element shapes, offered only while the selected method uses steps, the same
        /// condition that shows the Pixels field.
        /// </summary>
        private static readonly OptionItem<StructuringElement>[] Shapes =
        [
            new () {Value = StructuringElement.Ball,  Name = "Sphere"},
            new () {Value = StructuringElement.Octagon, Name = "Octagon"},
            new () {Value = StructuringElement.Box,     Name = "Box"},
        ];
        
        /// <summary>
        /// Skeleton variants, offered only when the method is ExtractSkeleton.
        /// </summary>
        private static readonly OptionItem<SkeletonLUT>[] Skeletons =
        [
            new() {Value = SkeletonLUT.Simple, Name = "Simple" },
            new() {Value = SkeletonLUT.MedialAxis, Name = "Medial Axis" },
            new() {Value = SkeletonLUT.MedialSurface, Name = "Medial Surface" },
        ];

        /// <summary>
        /// Built in the constructor from the same experiment and operation, and disposed in
        /// DisposeManaged.
        /// </summary>
        private Preview m_preview;
        public override IPreviewViewModel PreviewModel => m_preview;

        private ToolsAdapter m_toolsAdapter;
        public override IToolsViewModel ToolModel => m_toolsAdapter;

        /// <summary>
        /// Assigned in InitializeProperties rather than in the constructor, which is why disposal
        /// reaches it with a null-conditional call.
        /// </summary>
        private InputAdapter m_inputAdapter;
        
        /// <summary>
        /// Handlers attached to earlier models read models created later, such as m_shape inside
        /// the method handler. All of these fields must therefore be assigned before any of those
        /// handlers is raised.
        /// </summary>
        private OptionsPropertyModel<AdvancedObjectModification> m_method;
        private IntegerPropertyModel                             m_steps;
        private OptionsPropertyModel<InclusionSizeFilter>        m_inclusionSizeFilter;
        private UnitSettingPropertyModel                         m_inclusionSize;
        private OptionsPropertyModel<StructuringElement>         m_shape;
        private OptionsPropertyModel<SkeletonLUT>                m_skeletonType;
        private BooleanPropertyModel                             m_performPlaneWise;
        private BooleanPropertyModel                             m_createGroups;
        private BooleanPropertyModel                             m_mergeOverlappingObjects;

        /// <summary>
        /// The tools adapter must exist before InitializeProperties, because that method ends by
        /// passing Items to it.
        /// </summary>
        public ObjectMorphologyViewModel(Experiment experiment, ObjectMorphologyOperation operation) : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation);
            m_toolsAdapter = new ToolsAdapter();

            InitializeProperties();
        }

        /// <summary>
        /// Base cleanup runs first. The null-conditional calls cover an object whose construction
        /// stopped before every adapter was assigned.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            
            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_inputAdapter?.Dispose();
        }

        /// <summary>
        /// Connects the first input port, switches object colouring to random, and sets a default
        /// inclusion size from the input's pixel size.
        /// </summary>
        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0]);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.RANDOM);

            // The default size is set only when the primary input has an extent; without one,
            // InclusionSize keeps its current value.
            if (Operation.GetPrimaryInputPort().Extent is { } extent)
            {
                // Starts from the area of one pixel. For a pixel size of 0.5 by 0.5 by 2, this is
                // 0.25.
                double area = extent.PixelSize.X * extent.PixelSize.Y;

                // When the work is not plane-wise, the size is a voxel volume. In the example,
                // 0.25 times 2 gives 0.5.
                if (!Operation.PerformPlaneWise)
                {
                    area *= extent.PixelSize.Z;
                }

                // The default is 100 pixels or voxels. The example gives 25 when plane-wise and 50
                // otherwise.
                Operation.InclusionSize = area * 100d;
            }
        }

        private void InitializeProperties()
        {
            // Input picker limited to one selection, matching the single input port it is bound
            // to.
            var inputPorts = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = nameof(Operation.InputPorts),
                Name = "Input",
                OptionType = nameof(Operation.InputPorts),
                Description = "Select objects to modify.",
                MaximumNumberOfOptions = 1
            };
            // The adapter starts from the object tags that the port already holds.
            m_inputAdapter = new InputAdapter(Operation.InputPorts[0], inputPorts)
            {
                SelectedInputs = Operation.InputPorts[0].ObjectTags
            };
            // When the selection changes, the adapter's selected inputs become the port's new
            // connection.
            inputPorts.PropertyChanged += Update(nameof(inputPorts.SelectedTypedOptions), _ =>
            {
                Operation.InputPorts[0].SetConnection(m_inputAdapter.SelectedInputs);
            });

            m_method = new()
            {
                Id = nameof(Operation.Method),
                Name = "Method",
                AvailableTypedOptions = Modifications,
                SelectedTypedOption = Modifications.FindMatchingOrFirst(Operation.Method),
            };
            // Unlike most handlers here, this one is registered without a property name. It writes
            // the chosen method and then recomputes visibility for every control that depends on
            // the method.
            m_method.PropertyChanged += Update(_ =>
            {
                Operation.Method = m_method.SelectedTypedOption!.Value;

                // Shape and Pixels are shown and hidden together, because both apply only to
                // methods that use steps.
                m_shape!.IsVisible = m_steps!.IsVisible = Operation.Method.UsesSteps();

                m_inclusionSize!.IsVisible = m_inclusionSizeFilter!.IsVisible = IsInclusionSizeVisible();

                m_skeletonType!.IsVisible = Operation.Method == AdvancedObjectModification.ExtractSkeleton;
                // The plane-wise toggle is hidden only for skeleton extraction.
                m_performPlaneWise!.IsVisible = Operation.Method != AdvancedObjectModification.ExtractSkeleton;
                m_createGroups!.IsVisible = Operation.Method.ResultsInUnconnectedComponents();
                m_mergeOverlappingObjects!.IsVisible = Operation.Method.ResultsInOverlappingObjects();
            });

            // The step count is labelled Pixels and limited to the range 1 to 255.
            m_steps = new()
            {
                Id = nameof(Operation.Steps),
                Name = "Pixels",
                Minimum = 1,
                Maximum = 255,
                IsVisible = Operation.Method.UsesSteps(),
                Value = Operation.Steps,
            };
            m_steps.PropertyChanged += Update(nameof(m_steps.Value), _ =>
                Operation.Steps = m_steps.Value
            );

            m_inclusionSizeFilter = new()
            {
                Id = nameof(Operation.InclusionSizeFilter),
                Name = "Inclusion Filter",
                AvailableTypedOptions = InclusionFilters,
                SelectedTypedOption = InclusionFilters.FindMatchingOrFirst(Operation.InclusionSizeFilter),
                IsVisible = IsInclusionSizeVisible(),
            };
            // Writes the filter and enables the size field only when the filter actually compares
            // against a size.
            m_inclusionSizeFilter.PropertyChanged += Update(_ =>
            {
                Operation.InclusionSizeFilter = m_inclusionSizeFilter.SelectedTypedOption!.Value;
                m_inclusionSize.IsEnabled = Operation.InclusionSizeFilter != InclusionSizeFilter.All;
            });

            // The unit type is fixed by PerformPlaneWise: Area when plane-wise, Volume otherwise.
            // UnitTypeChangeable is false, so only the plane-wise toggle can switch between area
            // and volume.
            m_inclusionSize = new()
            {
                Id = nameof(Operation.InclusionSize),
                Name = "Inclusion Size",
                UnitTypeChangeable = false,
                Value = Operation.PerformPlaneWise 
                    ? new() { Type = UnitType.Area, Value = Operation.InclusionSize }
                    : new() { Type = UnitType.Volume, Value = Operation.InclusionSize },
                IsEnabled = Operation.InclusionSizeFilter != InclusionSizeFilter.All,
                IsVisible = m_inclusionSizeFilter.IsVisible,
            };
            m_inclusionSize.Tools =
            [
                new UnitSettingToolModel(m_inclusionSize)
            ];
            // Converts the displayed value back to a raw number, choosing GetArea or GetVolume
            // from the operation's current PerformPlaneWise. This works only because the
            // plane-wise handler flips that flag before it converts the value.
            m_inclusionSize.PropertyChanged += Update(nameof(m_inclusionSize.Value), _ =>
            {
                if (Operation.PerformPlaneWise)
                {
                    Operation.InclusionSize = UnitConverter.GetArea(m_inclusionSize.Value);
                }
                else
                {
                    Operation.InclusionSize = UnitConverter.GetVolume(m_inclusionSize.Value);
                }
            });

            // Built after the method handler that sets its visibility, and given the same initial
            // visibility rule.
            m_shape = new OptionsPropertyModel<StructuringElement>
            {
                Id = nameof(Operation.Shape),
                Name = "Shape",
                AvailableTypedOptions = Shapes,
                SelectedTypedOption = Shapes.FindMatchingOrFirst(Operation.Shape),
                IsVisible = Operation.Method.UsesSteps(),
            };
            m_shape.PropertyChanged += Update(nameof(m_shape.SelectedTypedOption), _ =>
                Operation.Shape = m_shape.SelectedTypedOption!.Value
            );

            m_skeletonType = new OptionsPropertyModel<SkeletonLUT>
            {
                Id = nameof(Operation.SkeletonType),
                Name = "Skeleton",
                AvailableTypedOptions = Skeletons,
                SelectedTypedOption = Skeletons.FindMatchingOrFirst(Operation.SkeletonType),
                IsVisible = Operation.Method == AdvancedObjectModification.ExtractSkeleton,
            };
            m_skeletonType.PropertyChanged += Update(nameof(m_skeletonType.SelectedTypedOption), _ =>
                Operation.SkeletonType = m_skeletonType.SelectedTypedOption!.Value
            );

            // Hidden for skeleton extraction, the same rule used in the method handler and in
            // OperationChanged.
            m_performPlaneWise = new()
            {
                Id = nameof(Operation.PerformPlaneWise),
                Name = "Perform plane wise",
                Value = Operation.PerformPlaneWise,
                IsVisible = Operation.Method != AdvancedObjectModification.ExtractSkeleton,
            };
            m_performPlaneWise.PropertyChanged += Update(nameof(m_performPlaneWise.Value), _ =>
            {
                // The operation flag flips before the displayed value is converted to the new unit
                // type, so the Area/Volume type of the control always follows PerformPlaneWise
                // and the inclusion size handler it raises uses the matching converter.
                Operation.PerformPlaneWise = m_performPlaneWise.Value;
                m_inclusionSize.Value = UnitConverter.ToType(m_inclusionSize.Value, m_performPlaneWise.Value ? UnitType.Area : UnitType.Volume);
            });

            // Shown only for methods whose result can split objects into unconnected components.
            m_createGroups = new()
            {
                Id = nameof(Operation.CreateGroups),
                Name = "Create groups",
                Value = Operation.CreateGroups,
                IsVisible = Operation.Method.ResultsInUnconnectedComponents(),
            };
            m_createGroups.PropertyChanged += Update(nameof(m_createGroups.Value), _ =>
                Operation.CreateGroups = m_createGroups.Value
            );

            // Shown only for methods whose result can make objects overlap.
            m_mergeOverlappingObjects = new()
            {
                Id = nameof(Operation.MergeOverlappingObjects),
                Name = "Merge overlapping objects",
                Value = Operation.MergeOverlappingObjects,
                IsVisible = Operation.Method.ResultsInOverlappingObjects(),
            };
            m_mergeOverlappingObjects.PropertyChanged += Update(nameof(m_mergeOverlappingObjects.Value), _ =>
                Operation.MergeOverlappingObjects = m_mergeOverlappingObjects.Value
            );

            // Items lists the models in display order, starting with the input picker.
            Items =
            [
                inputPorts,
                m_method,
                m_steps,
                m_inclusionSizeFilter,
                m_inclusionSize,
                m_shape,
                m_skeletonType,
                m_performPlaneWise,
                m_createGroups,
                m_mergeOverlappingObjects,
            ];

            // Registering Items here is why m_toolsAdapter must be created before
            // InitializeProperties runs.
            m_toolsAdapter.AddTools(Items);
        }

        /// <summary>
        /// Ignores propertyName and re-reads every setting and visibility rule from the operation,
        /// so a change made outside this panel always shows up in the panel.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            // Re-reads the port's object tags, so the selection follows connections changed
            // elsewhere.
            m_inputAdapter.SelectedInputs = Operation.InputPorts[0].ObjectTags;
            
            m_method.SelectedTypedOption = Modifications.FindMatchingOrFirst(Operation.Method);
            m_steps.IsVisible = Operation.Method.UsesSteps();
            m_steps.Value = Operation.Steps;

            m_inclusionSizeFilter.SelectedTypedOption = InclusionFilters.FindMatchingOrFirst(Operation.InclusionSizeFilter);
            m_inclusionSizeFilter.IsVisible = IsInclusionSizeVisible();
            // Rebuilds the displayed size from the raw InclusionSize, tagging it Area or Volume by
            // PerformPlaneWise, in the same way as the constructor.
            m_inclusionSize.Value = Operation.PerformPlaneWise
                ? new() { Type = UnitType.Area, Value = Operation.InclusionSize }
                : new() { Type = UnitType.Volume, Value = Operation.InclusionSize };
            m_inclusionSize.IsEnabled = Operation.InclusionSizeFilter != InclusionSizeFilter.All;
            // The size field follows the filter's visibility, which was just recomputed from the
            // method.
            m_inclusionSize.IsVisible = m_inclusionSizeFilter.IsVisible;

            m_shape.SelectedTypedOption = Shapes.FindMatchingOrFirst(Operation.Shape);
            m_shape.IsVisible = Operation.Method.UsesSteps();
            m_skeletonType.SelectedTypedOption = Skeletons.FindMatchingOrFirst(Operation.SkeletonType);
            m_skeletonType.IsVisible = Operation.Method == AdvancedObjectModification.ExtractSkeleton;
            // The flag's value is refreshed first, and its visibility then follows the method
            // rule.
            m_performPlaneWise.Value = Operation.PerformPlaneWise;
            m_performPlaneWise.IsVisible = Operation.Method != AdvancedObjectModification.ExtractSkeleton;
            m_createGroups.Value = Operation.CreateGroups;
            m_createGroups.IsVisible = Operation.Method.ResultsInUnconnectedComponents();
            m_mergeOverlappingObjects.Value = Operation.MergeOverlappingObjects;
            m_mergeOverlappingObjects.IsVisible = Operation.Method.ResultsInOverlappingObjects();
        }

        /// <summary>
        /// True only for FillInclusions and ExtractInclusions, the two methods where an inclusion
        /// size filter applies.
        /// </summary>
        private bool IsInclusionSizeVisible()
        {
            return Operation.Method is AdvancedObjectModification.FillInclusions or AdvancedObjectModification.ExtractInclusions;
        }
    }
}
