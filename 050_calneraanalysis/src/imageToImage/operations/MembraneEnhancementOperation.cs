/*
 * Exposes a membrane enhancement filter as a voxel operation whose parameters scripts can set and
 * whose properties raise change notifications. Every property reads and writes one settings
 * object. The filter and the plane-wise strategy only pick up those values when
 * UpdateOperationFromSettings runs, which happens at construction, after JSON loading and at the
 * start of Configure. Configure then checks that the membrane width and the maximum gap fit the
 * input's voxel spacing. The smallest spacing is the lower bound and MaxKernelSize times that
 * spacing is the upper bound.
 */
using System;
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageToImage.filters;
using calnera.analysis.utils;
using calnera.units;
using Newtonsoft.Json;
using System.Xml;

namespace calnera.analysis.imageToImage.operations
{
    [Operation( MembraneEnhancementOperationID,
        Name = "Membrane Detection",
        CategoryId = "operation.category.voxel",
        HelpId = 1081 )]
    public class MembraneEnhancementOperation : ImageToImageOperation
    {
        public const string MembraneEnhancementOperationID = "calnera.analysis.voxel.MembraneDetection";

        /// <summary>
        /// Shared by all instances and writable at run time, so a change alters the upper bound in
        /// every later Configure call. The bound is this many times the smallest voxel spacing.
        /// </summary>
        public static int MaxKernelSize = 50;

        /// <summary>
        /// Backs every property and is replaced wholesale by LoadJsonSettings, so a reference taken
        /// to an earlier instance no longer reflects the operation.
        /// </summary>
        MembraneEnhancementOperationSettings m_settings;

        public MembraneEnhancementOperation( OperationDescriptor descriptor )
            : base( descriptor )
        {
            // The filter must exist before UpdateOperationFromSettings runs, because that method
            // casts Filter to this type and writes to it.
            Filter = new MembraneEnhancementFilter();
            m_settings = MembraneEnhancementOperationSettings.CreateDefault();
            UpdateOperationFromSettings();
        }

        /// <summary>
        /// True only when not running plane-wise. The PerformPlaneWise setter raises
        /// OnIs2DPreviewAccurateChanged because this value follows that flag.
        /// </summary>
        public override bool RequiresAdditionalPlanesFor2DPreview => !PerformPlaneWise;

        public override bool PerformPlaneWise
        {
            get => m_settings.PerformPlaneWise;
            set
            {
                // Events fire only on an actual change. The plane-wise and preview events fire as
                // well because the strategy and RequiresAdditionalPlanesFor2DPreview both depend
                // on this flag.
                if ( PerformPlaneWise != value )
                {
                    m_settings.PerformPlaneWise = value;
                    OnPropertyChanged( nameof( PerformPlaneWise ) );
                    OnPlaneWiseSettingsChanged();
                    OnIs2DPreviewAccurateChanged();
                }
            }
        }

        /// <summary>
        /// Script-facing form of MembraneWidth. The getter labels the stored number as micrometers,
        /// and the setter goes through MembraneWidth so the change check and notification still
        /// apply.
        /// </summary>
        [Scriptable( Name = "MembraneWidth" )]
        public UnitValue MembraneWidthUnitValue
        {
            get => Length.Micrometers( MembraneWidth ).AsUnitValue();
            set => MembraneWidth = UnitConverter.AsUnitSetting( value ).Value;
        }

        public double MembraneWidth
        {
            get => m_settings.MembraneWidth;
            set
            {
                // Only the settings object changes here. The filter sees the new width on the next
                // UpdateOperationFromSettings, which Configure runs first.
                if ( MembraneWidth != value )
                {
                    m_settings.MembraneWidth = value;
                    OnPropertyChanged( nameof( MembraneWidth ) );
                }
            }
        }

        /// <summary>
        /// Same pattern as MembraneWidthUnitValue, applied to MaxGapSize.
        /// </summary>
        [Scriptable( Name = "MaxGapSize" )]
        public UnitValue MaxGapSizeUnitValue
        {
            get => Length.Micrometers( MaxGapSize ).AsUnitValue();
            set => MaxGapSize = UnitConverter.AsUnitSetting( value ).Value;
        }

        public double MaxGapSize
        {
            get => m_settings.MaxGapSize;
            set
            {
                if ( MaxGapSize != value )
                {
                    m_settings.MaxGapSize = value;
                    OnPropertyChanged( nameof( MaxGapSize ) );
                }
            }
        }

        [Scriptable]
        public bool MaintainColorRange
        {
            get => m_settings.MaintainColorRange;
            set
            {
                if ( MaintainColorRange != value )
                {
                    m_settings.MaintainColorRange = value;
                    OnPropertyChanged( nameof( MaintainColorRange ) );
                }
            }
        }

        public override VoxelOperationOutputMode OutputMode
        {
            get => m_settings.OutputMode;
            set
            {
                if ( OutputMode != value )
                {
                    m_settings.OutputMode = value;
                    OnPropertyChanged( nameof( OutputMode ) );
                }
            }
        }

        public override string OutputFilePath
        {
            get => m_settings.OutputFilePath;
            set
            {
                if ( OutputFilePath != value )
                {
                    m_settings.OutputFilePath = value;
                    OnPropertyChanged( nameof( OutputFilePath ) );
                }
            }
        }

        public override bool CreateNewChannels
        {
            get => m_settings.CreateNewChannels;
            set
            {
                if ( CreateNewChannels != value )
                {
                    m_settings.CreateNewChannels = value;
                    OnPropertyChanged( nameof( CreateNewChannels ) );
                }
            }
        }

        /// <summary>
        /// Replaces the settings with the parsed JSON, passing the default factory to the base
        /// loader, then pushes the values into the filter and strategy at once.
        /// </summary>
        public override void LoadJsonSettings( string json, ISettingsErrorHandler errorHandler )
        {
            m_settings = LoadJsonSettings<MembraneEnhancementOperationSettings>( json, errorHandler, MembraneEnhancementOperationSettings.CreateDefault );
            UpdateOperationFromSettings();
        }

        /// <summary>
        /// Stores the whole settings object as JSON text in the element; enum fields marked with
        /// StringEnumConverter are written by name.
        /// </summary>
        public override void SaveSettings( XmlElement element, SerializationContext context )
        {
            element.InnerText = JsonConvert.SerializeObject( m_settings );
        }

        /// <summary>
        /// Copies the filter parameters and the plane-wise flag from the settings. The cast assumes
        /// Filter is still the MembraneEnhancementFilter set in the constructor.
        /// </summary>
        void UpdateOperationFromSettings()
        {
            var membraneFilter = Filter as MembraneEnhancementFilter;
            membraneFilter.MaxGapSize = m_settings.MaxGapSize;
            membraneFilter.MembraneWidth = m_settings.MembraneWidth;
            membraneFilter.MaintainColorRange = m_settings.MaintainColorRange;

            Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;

        }

        public override OperationResult Configure()
        {
            // Syncs the filter first so that validation and execution use the latest property
            // values.
            UpdateOperationFromSettings();
            var result = base.Configure();

            if ( result.IsError )
            {
                return result;
            }

            // Only the first input port is checked, and an unconnected port and a missing extent
            // yield the same error.
            InputPort input = InputPorts[0];

            if ( !input.IsConnected )
            {
                return OperationResult.Error( "no input data" );
            }

            var inputExtent = input.Extent;
            if ( inputExtent == null )
            {
                return OperationResult.Error( "no input data" );
            }

            // The lower bound is the finest in-plane spacing, and Z counts only for 3D execution.
            // Example: spacing 0.2 x 0.25 x 1 in 3D gives minRadius 0.2 and an upper bound of 50 x
            // 0.2 = 10, so the defaults (width 0.5, gap 2) pass.
            var minRadius = Math.Min( inputExtent.PixelSize.X, inputExtent.PixelSize.Y );
            if ( ExecutesIn3D( inputExtent ) )
            {
                // 2.5D filter so smallest Z Spacing size is ok, too!
                minRadius = Math.Min( minRadius, inputExtent.PixelSize.Z );
            }

            var maxMembraneSize = MaxKernelSize * minRadius;

            // Checks run width first, then gap, each upper bound before its lower bound, and the
            // first failure is returned. A value equal to a bound is accepted.
            if ( MembraneWidth > maxMembraneSize )
            {
                return OperationResult.Error( $"The filter exceeds the maximum kernel size capabilities. For the current input we allow a maximum membrane width of: {Length.Micrometers( maxMembraneSize ).AsUnitValue().StringValue}" );
            }

            if ( MembraneWidth < minRadius )
            {
                return OperationResult.Error( $"The membrane width has to be at least {Length.Micrometers( minRadius ).AsUnitValue().StringValue}" );
            }

            if ( MaxGapSize > maxMembraneSize )
            {
                return OperationResult.Error( $"The filter exceeds the maximum kernel size capabilities. For the current input we allow a maximum gap size of: {Length.Micrometers( maxMembraneSize ).AsUnitValue().StringValue}" );
            }

            if ( MaxGapSize < minRadius )
            {
                return OperationResult.Error( $"The max gap size has to be at least {Length.Micrometers( minRadius ).AsUnitValue().StringValue}" );
            }

            // On success the base result is returned unchanged.
            return result;
        }
    }

}
