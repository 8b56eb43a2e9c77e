/*
 * Null-tolerant accessors for the metadata object tree: each extension method returns a child
 * node, or null when the receiver is null or its Has flag reports the child as absent. Because
 * extension methods can be invoked on a null receiver, calls chain without intermediate checks.
 * For example, store.TryGetInformation().TryGetImage().TryGetDimensions().TryGetChannels() yields
 * null at the first missing level instead of throwing. The methods share no state and need no call
 * order. The receiver's Has property is always tested before the child property, and the child is
 * read only when the flag is true.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Safe extensions to all-nullable metadata objects where the child objects
    /// are guaranteed to have default objects in case of a malformed xml tree.
    /// 
    /// This functionality is only enabled by setting the default values to null in the autogenerator.
    /// </summary>
    public static class NullableMetadata
    {
        /// <summary>
        /// Safe dimension accessor. May return null if metadata was not set or available.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.DimensionsMetadata TryGetDimensions([MaybeNull] this Metadata.InformationImageMetadata self)
        {
            // Null is tested before HasDimensions so the flag is never read on a null receiver;
            // the input is the node TryGetImage returns, so a missing information or image level
            // arrives here as null and passes through.
            if ((self is null) || (self.HasDimensions is false))
                return null;
            return self.Dimensions;
        }

        /// <summary>
        /// Safe track accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.DimensionTrackMetadataCollection TryGetTracks([MaybeNull] this Metadata.DimensionsMetadata self)
        {
            // Tracks hang below the node TryGetDimensions returns; a false HasTracks yields null
            // even when the dimensions node itself exists.
            if ((self is null) || (self.HasTracks is false))
                return null;
            return self.Tracks;
        }
        /// <summary>
        /// Safe document accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.InformationDocumentMetadata TryGetDocument([MaybeNull] this Metadata.InformationMetadata self)
        {
            // Document, image, instrument, processing, user and application all branch from the
            // InformationMetadata returned by TryGetInformation, each guarded only by its own Has
            // flag.
            if ((self is null) || (self.HasDocument is false))
                return null;
            return self.Document;
        }

        /// <summary>
        /// Safe image accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.InformationImageMetadata TryGetImage([MaybeNull] this Metadata.InformationMetadata self)
        {
            // The image node returned here is the receiver for TryGetDimensions,
            // TryGetSpatialRelations and TryGetSession, which all accept a null from this step.
            if ((self is null) || (self.HasImage is false))
                return null;
            return self.Image;
        }

        /// <summary>
        /// Safe instrument accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.InstrumentMetadata TryGetInstrument([MaybeNull] this Metadata.InformationMetadata self)
        {
            // The instrument node returned here is the receiver for TryGetFirstMicroscope.
            if ((self is null) || (self.HasInstrument is false))
                return null;
            return self.Instrument;
        }

        /// <summary>
        /// Safe Processing accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.ProcessingMetadata TryGetProcessing([MaybeNull] this Metadata.InformationMetadata self)
        {
            // Null means either that the information node was missing or that HasProcessing is
            // false; callers cannot tell the two cases apart.
            if ((self is null) || (self.HasProcessing is false))
                return null;
            return self.Processing;
        }

        /// <summary>
        /// Safe information accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.InformationMetadata TryGetInformation([MaybeNull] this Metadata.CommonMetadataStore self)
        {
            // Entry point of the information chain: a null store and a store whose HasInformation
            // is false both give null.
            if ((self is null) || (self.HasInformation is false))
                return null;
            return self.Information;
        }

        /// <summary>
        /// Safe appliance collection accessor
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.ApplianceCollection TryGetAppliances([MaybeNull] this Metadata.ImageMetadataNodeStore self)
        {
            // Appliances and scaling branch from ImageMetadataNodeStore rather than from the
            // information chain, so they start a separate chain of calls.
            if ((self is null) || (self.HasAppliances is false))
                return null;
            return self.Appliances;
        }

        /// <summary>
        /// Safe Scaling accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Document.Scaling TryGetScaling([MaybeNull] this Metadata.ImageMetadataNodeStore self)
        {
            // The Scaling returned here feeds TryGetCameraPixelDistance, which also accepts the
            // null this step can return.
            if ((self is null) || (self.HasScaling is false))
                return null;

            return self.Scaling;
        }

        /// <summary>
        /// Safe User metadata accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.InformationUserMetadata TryGetUser([MaybeNull] this Metadata.InformationMetadata self)
        {
            // Only HasUser is tested; when it is true the User property is returned as it is.
            if ((self is null) || (self.HasUser is false))
                return null;
            return self.User;
        }

        /// <summary>
        /// Safe Application metadata accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.InformationApplicationMetadata TryGetApplication([MaybeNull] this Metadata.InformationMetadata self)
        {
            if ((self is null) || (self.HasApplication is false))
                return null;
            return self.Application;
        }

        /// <summary>
        /// Safe accessor of SpatialRelationsMetadata.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.SpatialRelationsMetadata TryGetSpatialRelations([MaybeNull] this Metadata.InformationImageMetadata self)
        {
            // Spatial relations share the image node with dimensions and session, so all three
            // fail together when the image level is absent.
            if ((self is null) || (self.HasSpatialRelations is false))
                return null;
            return self.SpatialRelations;
        }

        /// <summary>
        /// Safe session accessor for InformationImageMetadata.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.ImageSessionMetadata TryGetSession([MaybeNull] this Metadata.InformationImageMetadata self)
        {
            // When HasSession is false the Session property is not read at all.
            if ((self is null) || (self.HasSession is false))
                return null;
            return self.Session;
        }

        /// <summary>
        /// Safe data accessor for Appliance.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.ApplianceData TryGetData([MaybeNull] this Metadata.Appliance self)
        {
            // First link of the chain Appliance, ApplianceData, AppliancesSEMMetadata,
            // SEMParametersMetadata; each next accessor takes the previous result, null included.
            if ((self is null) || (self.HasData is false))
                return null;
            return self.Data;
        }

        /// <summary>
        /// Safe SEMData accessor for ApplianceData.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.AppliancesSEMMetadata TryGetSEMData([MaybeNull] this Metadata.ApplianceData self)
        {
            if ((self is null) || (self.HasSEMData is false))
                return null;
            return self.SEMData;
        }

        /// <summary>
        /// Safe Parameters accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.SEMParametersMetadata TryGetParameters([MaybeNull] this Metadata.AppliancesSEMMetadata self)
        {
            // Last link of the appliance chain: a null from TryGetData or TryGetSEMData propagates
            // to null here.
            if ((self is null) || (self.HasParameters is false))
                return null;
            return self.Parameters;
        }

        /// <summary>
        /// Safe camera pixel distance accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Size? TryGetCameraPixelDistance([MaybeNull] this Document.Scaling self)
        {
            // Unlike the other accessors this returns a nullable Size value, so callers test
            // HasValue; null comes from a missing Scaling or from HasValidCameraPixelDistance
            // being false.
            if ((self is null) || (self.HasValidCameraPixelDistance is false))
            {
                return null;
            }
            return self.CameraPixelDistance;
        }

        /// <summary>
        /// Safe accessor for dimension channels
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.DimensionChannelMetadataCollection TryGetChannels([MaybeNull] this Metadata.DimensionsMetadata self)
        {
            // Channels are the sibling of TryGetTracks under the same dimensions node and follow
            // the same guard.
            if ((self is null) || (self.HasChannels is false))
                return null;
            return self.Channels;
        }

        /// <summary>
        /// First microscope accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.InstrumentMicroscopeMetadata TryGetFirstMicroscope([MaybeNull] this Metadata.InstrumentMetadata self)
        {
            // HasMicroscopes alone gates the indexer; when it is true element 0 of Microscopes is
            // returned and any further microscopes are ignored.
            if ((self is null) || (self.HasMicroscopes is false))
                return null;
            return self.Microscopes[0];
        }

        /// <summary>
        /// Safe detector adapter accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.DetectorAdapterMetadata TryGetDetectorAdapter([MaybeNull] this Metadata.InstrumentDetectorMetadata self)
        {
            // Start of the detector chain: the adapter returned here is the receiver for
            // TryGetMicroLensArray.
            if ((self is null) || (self.HasDetectorAdapter is false))
                return null;
            return self.DetectorAdapter;
        }

        /// <summary>
        /// Safe microlens array accessor.
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [return: MaybeNull]
        public static Metadata.MicroLensArrayMetadata TryGetMicroLensArray([MaybeNull] this Metadata.DetectorAdapterMetadata self)
        {
            // Null when the detector or adapter level was missing or HasMicroLensArray is false.
            if ((self is null) || (self.HasMicroLensArray is false))
                return null;
            return self.MicroLensArray;
        }
    }
}
