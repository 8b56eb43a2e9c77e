/*
 * Wraps a morphology image filter as a voxel operation whose method, structuring element and
 * radius scripts can set. Each property writes only to a settings object.
 * UpdateOperationFromSettings copies those values into the filter and the plane-wise strategy at
 * construction, after JSON loading and at the start of Configure. Configure then rejects a radius
 * outside the range set by the input's smallest voxel spacing and MaxDistance multiples of it.
 */
using System;

using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.utils;
using calnera.processing.settings;
using calnera.units;
using Newtonsoft.Json;
using System.Xml;

namespace calnera.analysis.imageToImage.operations
{
    [Operation(Id,
        Name = "Morphology Filter",
        ShortName = "Morphology",
        CategoryId = "operation.category.voxel",
        HelpId = 1083)]
    public class MorphologyOperation : ImageToImageOperation
    {
        public const string Id = "calnera.analysis.voxel.Morphology";

        /// <summary>
        /// Upper radius bound, counted in multiples of the smallest voxel spacing; for a spacing of
        /// 0.5 it gives 128 x 0.5 = 64.
        /// </summary>
        public const int MaxDistance = 128;

        /// <summary>
        /// Backs every property; LoadJsonSettings swaps in a new instance.
        /// </summary>
        MorphologyOperationSettings m_settings;

        public MorphologyOperation( OperationDescriptor descriptor)
            : base( descriptor )
        {
            // Created before UpdateOperationFromSettings runs, because that method casts Filter to
            // this type and writes to it.
            Filter = new MorphologyImageToImageFilter();
            m_settings = MorphologyOperationSettings.CreateDefault();
            UpdateOperationFromSettings();
        }

        /// <summary>
        /// True only when not plane-wise; the PerformPlaneWise setter announces each change of this
        /// value.
        /// </summary>
        public override bool RequiresAdditionalPlanesFor2DPreview => !PerformPlaneWise;

        [Scriptable]
        public MorphologyFilter Method
        {
            get => m_settings.Method;
            set
            {
                if ( Method != value )
                {
                    m_settings.Method = value;
                    OnPropertyChanged( nameof( Method ) );
                }
            }
        }

        [Scriptable]
        public StructuringElement Shape
        {
            get => m_settings.Shape;
            set
            {
                if ( Shape != value )
                {
                    m_settings.Shape = value;
                    OnPropertyChanged( nameof( Shape ) );
                }
            }
        }

        /// <summary>
        /// Script-facing Radius. The getter tags the stored number as micrometers, and the setter
        /// routes through Radius so change notification applies.
        /// </summary>
        [Scriptable( Name = "Radius" )]
        public UnitValue RadiusUnitValue
        {
            get => Length.Micrometers( Radius ).AsUnitValue();
            set => Radius = UnitConverter.AsUnitSetting( value ).Value;
        }

        public double Radius
        {
            get => m_settings.Radius;
            set
            {
                // Updates only the settings. The filter receives the new radius when Configure
                // next calls UpdateOperationFromSettings.
                if ( Radius != value )
                {
                    m_settings.Radius = value;
                    OnPropertyChanged( nameof( Radius ) );
                }
            }
        }

        public override bool PerformPlaneWise
        {
            get => m_settings.PerformPlaneWise;
            set
            {
                // Besides the usual notification, raises the plane-wise and preview-accuracy
                // events, since the strategy and RequiresAdditionalPlanesFor2DPreview both follow
                // this flag.
                if ( PerformPlaneWise != value )
                {
                    m_settings.PerformPlaneWise = value;
                    OnPropertyChanged( nameof( PerformPlaneWise ) );
                    OnPlaneWiseSettingsChanged();
                    OnIs2DPreviewAccurateChanged();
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
        /// Replaces the settings from JSON, passing CreateDefault to the base loader, then pushes
        /// the values into the filter.
        /// </summary>
        public override void LoadJsonSettings( string json, ISettingsErrorHandler errorHandler )
        {
            m_settings = LoadJsonSettings<MorphologyOperationSettings>( json, errorHandler, MorphologyOperationSettings.CreateDefault );
            UpdateOperationFromSettings();
        }

        /// <summary>
        /// Stores the whole settings object as JSON text in the element, with the enums written by
        /// name.
        /// </summary>
        public override void SaveSettings( XmlElement element, SerializationContext context )
        {
            element.InnerText = JsonConvert.SerializeObject( m_settings );
        }

        /// <summary>
        /// Filter.Filter receives the morphology method. The cast assumes Filter is still the
        /// instance created in the constructor.
        /// </summary>
        void UpdateOperationFromSettings()
        {
            var filter3D = Filter as MorphologyImageToImageFilter;
            filter3D.Filter = m_settings.Method;
            filter3D.Shape = m_settings.Shape;
            filter3D.Radius = m_settings.Radius;

            Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;
        }

        public override OperationResult Configure()
        {
            // Syncs first so that the radius checked below, which is read back from the filter,
            // matches the current settings.
            UpdateOperationFromSettings();
            var result = base.Configure();

            if ( result.IsError )
            {
                return result;
            }

            InputPort input = InputPorts[ 0 ];

            if ( !input.IsConnected )
            {
                return OperationResult.Error( "no input data" );
            }

            var inputExtent = input.Extent;
            if ( inputExtent == null )
            {
                return OperationResult.Error( "no input data" );
            }

            // Example: spacing 0.5 x 0.5 x 2 in 3D gives minRadius 0.5 and maxRadius 64, so the
            // default radius 4 passes. Z spacing counts only when ExecutesIn3D is true.
            var minRadius = Math.Min( inputExtent.PixelSize.X, inputExtent.PixelSize.Y );
            if ( ExecutesIn3D( inputExtent ) )
            {
                // 2.5D filter so smallest Z Spacing size is ok, too!
                minRadius = Math.Min( minRadius, inputExtent.PixelSize.Z );
            }

            var maxRadius = MaxDistance * minRadius;
            var morphologyFilter = Filter as MorphologyImageToImageFilter;
            // The radius is read from the filter, not from the settings; the two agree because
            // Configure synced them above. A value equal to either bound is accepted.
            if ( morphologyFilter.Radius > maxRadius )
            {
                return OperationResult.Error( $"Radius has to be less than {Length.Micrometers( maxRadius ).AsUnitValue().StringValue}" );
            }

            if ( morphologyFilter.Radius < minRadius )
            {
                return OperationResult.Error( $"Radius has to be at least {Length.Micrometers( minRadius ).AsUnitValue().StringValue}" );
            }

            return result;
        }
    }
}
