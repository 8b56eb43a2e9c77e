namespace Zenlelio.Micro.Imaging.Resources {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ResourceStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ResourceStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zenlelio.Micro.Imaging.Resources.ResourceStrings", typeof(ResourceStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ApoTomeGrid_AD {
            get {
                return ResourceManager.GetString("ApoTomeGrid_AD", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_AH {
            get {
                return ResourceManager.GetString("ApoTomeGrid_AH", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_AL {
            get {
                return ResourceManager.GetString("ApoTomeGrid_AL", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_ED {
            get {
                return ResourceManager.GetString("ApoTomeGrid_ED", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_EH {
            get {
                return ResourceManager.GetString("ApoTomeGrid_EH", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_EL {
            get {
                return ResourceManager.GetString("ApoTomeGrid_EL", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_H1 {
            get {
                return ResourceManager.GetString("ApoTomeGrid_H1", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_IH {
            get {
                return ResourceManager.GetString("ApoTomeGrid_IH", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_IL {
            get {
                return ResourceManager.GetString("ApoTomeGrid_IL", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_IM {
            get {
                return ResourceManager.GetString("ApoTomeGrid_IM", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_L1 {
            get {
                return ResourceManager.GetString("ApoTomeGrid_L1", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_M {
            get {
                return ResourceManager.GetString("ApoTomeGrid_M", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_OD {
            get {
                return ResourceManager.GetString("ApoTomeGrid_OD", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_OH {
            get {
                return ResourceManager.GetString("ApoTomeGrid_OH", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_OL {
            get {
                return ResourceManager.GetString("ApoTomeGrid_OL", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_Undefined {
            get {
                return ResourceManager.GetString("ApoTomeGrid_Undefined", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_VD {
            get {
                return ResourceManager.GetString("ApoTomeGrid_VD", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_VH {
            get {
                return ResourceManager.GetString("ApoTomeGrid_VH", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_VL {
            get {
                return ResourceManager.GetString("ApoTomeGrid_VL", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_WH {
            get {
                return ResourceManager.GetString("ApoTomeGrid_WH", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_WL {
            get {
                return ResourceManager.GetString("ApoTomeGrid_WL", resourceCulture);
            }
        }
        
        internal static string ApoTomeGrid_WM {
            get {
                return ResourceManager.GetString("ApoTomeGrid_WM", resourceCulture);
            }
        }
        
        internal static string ApplicationContext_ApplicationErrorMessageTitle {
            get {
                return ResourceManager.GetString("ApplicationContext_ApplicationErrorMessageTitle", resourceCulture);
            }
        }
        
        internal static string CalibrationMarkerMetadataCollection_Marker {
            get {
                return ResourceManager.GetString("CalibrationMarkerMetadataCollection_Marker", resourceCulture);
            }
        }
        
        internal static string CompressionParameters_False {
            get {
                return ResourceManager.GetString("CompressionParameters_False", resourceCulture);
            }
        }
        
        internal static string CompressionParameters_Lossless {
            get {
                return ResourceManager.GetString("CompressionParameters_Lossless", resourceCulture);
            }
        }
        
        internal static string CompressionParameters_Quality {
            get {
                return ResourceManager.GetString("CompressionParameters_Quality", resourceCulture);
            }
        }
        
        internal static string CompressionParameters_True {
            get {
                return ResourceManager.GetString("CompressionParameters_True", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_1pixel {
            get {
                return ResourceManager.GetString("DataSourceAccessor_1pixel", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_AutoWiener {
            get {
                return ResourceManager.GetString("DataSourceAccessor_AutoWiener", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_Bit {
            get {
                return ResourceManager.GetString("DataSourceAccessor_Bit", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_ConfocalWienerFilter {
            get {
                return ResourceManager.GetString("DataSourceAccessor_ConfocalWienerFilter", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_Frame {
            get {
                return ResourceManager.GetString("DataSourceAccessor_Frame", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_Frames {
            get {
                return ResourceManager.GetString("DataSourceAccessor_Frames", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_HdrProcessingIntensity {
            get {
                return ResourceManager.GetString("DataSourceAccessor_HdrProcessingIntensity", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_HdrProcessingMode {
            get {
                return ResourceManager.GetString("DataSourceAccessor_HdrProcessingMode", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_HdrProcessingNumber {
            get {
                return ResourceManager.GetString("DataSourceAccessor_HdrProcessingNumber", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_HdrProcessingRelBrightness {
            get {
                return ResourceManager.GetString("DataSourceAccessor_HdrProcessingRelBrightness", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_LaserBlankingDisabled {
            get {
                return ResourceManager.GetString("DataSourceAccessor_LaserBlankingDisabled", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_LaserBlankingEnabled {
            get {
                return ResourceManager.GetString("DataSourceAccessor_LaserBlankingEnabled", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_ManualWiener {
            get {
                return ResourceManager.GetString("DataSourceAccessor_ManualWiener", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_NumberOfjDcvIterations {
            get {
                return ResourceManager.GetString("DataSourceAccessor_NumberOfjDcvIterations", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_PixelUpsamplingjDcv {
            get {
                return ResourceManager.GetString("DataSourceAccessor_PixelUpsamplingjDcv", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_QualityThresholdjDcv {
            get {
                return ResourceManager.GetString("DataSourceAccessor_QualityThresholdjDcv", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_Scenes {
            get {
                return ResourceManager.GetString("DataSourceAccessor_Scenes", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_Slice {
            get {
                return ResourceManager.GetString("DataSourceAccessor_Slice", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_Slices {
            get {
                return ResourceManager.GetString("DataSourceAccessor_Slices", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessor_Tiles {
            get {
                return ResourceManager.GetString("DataSourceAccessor_Tiles", resourceCulture);
            }
        }
        
        internal static string DataSourcePool_FileNotFoundInDirectory {
            get {
                return ResourceManager.GetString("DataSourcePool_FileNotFoundInDirectory", resourceCulture);
            }
        }
        
        internal static string DimensionChannelMetadata_InaccurateLaserIntensityWarning {
            get {
                return ResourceManager.GetString("DimensionChannelMetadata_InaccurateLaserIntensityWarning", resourceCulture);
            }
        }
        
        internal static string Exceptions_ArgumentException_Header {
            get {
                return ResourceManager.GetString("Exceptions_ArgumentException_Header", resourceCulture);
            }
        }
        
        internal static string Exceptions_ArgumentException_Message {
            get {
                return ResourceManager.GetString("Exceptions_ArgumentException_Message", resourceCulture);
            }
        }
        
        internal static string Exceptions_ArgumentNullException_Header {
            get {
                return ResourceManager.GetString("Exceptions_ArgumentNullException_Header", resourceCulture);
            }
        }
        
        internal static string Exceptions_ArgumentNullException_Message {
            get {
                return ResourceManager.GetString("Exceptions_ArgumentNullException_Message", resourceCulture);
            }
        }
        
        internal static string Exceptions_CausedBy {
            get {
                return ResourceManager.GetString("Exceptions_CausedBy", resourceCulture);
            }
        }
        
        internal static string Exceptions_DirectoryNotFound_Header {
            get {
                return ResourceManager.GetString("Exceptions_DirectoryNotFound_Header", resourceCulture);
            }
        }
        
        internal static string Exceptions_DirectoryNotFound_Message {
            get {
                return ResourceManager.GetString("Exceptions_DirectoryNotFound_Message", resourceCulture);
            }
        }
        
        internal static string Exceptions_FileNotFound_Header {
            get {
                return ResourceManager.GetString("Exceptions_FileNotFound_Header", resourceCulture);
            }
        }
        
        internal static string Exceptions_FileNotFound_Message {
            get {
                return ResourceManager.GetString("Exceptions_FileNotFound_Message", resourceCulture);
            }
        }
        
        internal static string Exceptions_General_Header {
            get {
                return ResourceManager.GetString("Exceptions_General_Header", resourceCulture);
            }
        }
        
        internal static string Exceptions_General_Message {
            get {
                return ResourceManager.GetString("Exceptions_General_Message", resourceCulture);
            }
        }
        
        internal static string Exceptions_TaskWasCanceled_Header {
            get {
                return ResourceManager.GetString("Exceptions_TaskWasCanceled_Header", resourceCulture);
            }
        }
        
        internal static string FileHelper_Error {
            get {
                return ResourceManager.GetString("FileHelper_Error", resourceCulture);
            }
        }
        
        internal static string FileNameVerification_Info {
            get {
                return ResourceManager.GetString("FileNameVerification_Info", resourceCulture);
            }
        }
        
        internal static string FillStyle_Cross {
            get {
                return ResourceManager.GetString("FillStyle_Cross", resourceCulture);
            }
        }
        
        internal static string FillStyle_DiagonalCross {
            get {
                return ResourceManager.GetString("FillStyle_DiagonalCross", resourceCulture);
            }
        }
        
        internal static string FillStyle_DownwardsDiagonal {
            get {
                return ResourceManager.GetString("FillStyle_DownwardsDiagonal", resourceCulture);
            }
        }
        
        internal static string FillStyle_HorizontalLine {
            get {
                return ResourceManager.GetString("FillStyle_HorizontalLine", resourceCulture);
            }
        }
        
        internal static string FillStyle_None {
            get {
                return ResourceManager.GetString("FillStyle_None", resourceCulture);
            }
        }
        
        internal static string FillStyle_Solid {
            get {
                return ResourceManager.GetString("FillStyle_Solid", resourceCulture);
            }
        }
        
        internal static string FillStyle_UpwardsDiagonal {
            get {
                return ResourceManager.GetString("FillStyle_UpwardsDiagonal", resourceCulture);
            }
        }
        
        internal static string FillStyle_VerticalLine {
            get {
                return ResourceManager.GetString("FillStyle_VerticalLine", resourceCulture);
            }
        }
        
        internal static string FunctionBase_ProgressMessageCompleted {
            get {
                return ResourceManager.GetString("FunctionBase_ProgressMessageCompleted", resourceCulture);
            }
        }
        
        internal static string FunctionBase_ProgressMessageCompleted_ {
            get {
                return ResourceManager.GetString("FunctionBase_ProgressMessageCompleted.", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_KeepMosaicTiles {
            get {
                return ResourceManager.GetString("FunctionProperty_KeepMosaicTiles", resourceCulture);
            }
        }
        
        internal static string Illumination_EpiFluorescent {
            get {
                return ResourceManager.GetString("Illumination_EpiFluorescent", resourceCulture);
            }
        }
        
        internal static string Illumination_MultiPhoton {
            get {
                return ResourceManager.GetString("Illumination_MultiPhoton", resourceCulture);
            }
        }
        
        internal static string Illumination_Other {
            get {
                return ResourceManager.GetString("Illumination_Other", resourceCulture);
            }
        }
        
        internal static string Illumination_Reflected {
            get {
                return ResourceManager.GetString("Illumination_Reflected", resourceCulture);
            }
        }
        
        internal static string Illumination_Transmitted {
            get {
                return ResourceManager.GetString("Illumination_Transmitted", resourceCulture);
            }
        }
        
        internal static string ImageCodec_ProgressSaveFileName {
            get {
                return ResourceManager.GetString("ImageCodec_ProgressSaveFileName", resourceCulture);
            }
        }
        
        internal static string ImageCodec_ProgressSaveNoFileName {
            get {
                return ResourceManager.GetString("ImageCodec_ProgressSaveNoFileName", resourceCulture);
            }
        }
        
        internal static string ImageCodec_TiffImageTooBig {
            get {
                return ResourceManager.GetString("ImageCodec_TiffImageTooBig", resourceCulture);
            }
        }
        
        internal static string ImageCodec_TiffTileTooBig {
            get {
                return ResourceManager.GetString("ImageCodec_TiffTileTooBig", resourceCulture);
            }
        }
        
        internal static string ImageCodec_UnsupportedFileFormat {
            get {
                return ResourceManager.GetString("ImageCodec_UnsupportedFileFormat", resourceCulture);
            }
        }
        
        internal static string ImageCodec_UnsupportedPixelType {
            get {
                return ResourceManager.GetString("ImageCodec_UnsupportedPixelType", resourceCulture);
            }
        }
        
        internal static string ImageFormation_Coherent {
            get {
                return ResourceManager.GetString("ImageFormation_Coherent", resourceCulture);
            }
        }
        
        internal static string ImageFormation_Incoherent {
            get {
                return ResourceManager.GetString("ImageFormation_Incoherent", resourceCulture);
            }
        }
        
        internal static string ImageFormation_Other {
            get {
                return ResourceManager.GetString("ImageFormation_Other", resourceCulture);
            }
        }
        
        internal static string ImageFormation_PartiallyCoherent {
            get {
                return ResourceManager.GetString("ImageFormation_PartiallyCoherent", resourceCulture);
            }
        }
        
        internal static string ImageFormation_Phase {
            get {
                return ResourceManager.GetString("ImageFormation_Phase", resourceCulture);
            }
        }
        
        internal static string ImageHistogramView_Red {
            get {
                return ResourceManager.GetString("ImageHistogramView_Red", resourceCulture);
            }
        }
        
        internal static string ImageProcessing_CancelFunction {
            get {
                return ResourceManager.GetString("ImageProcessing_CancelFunction", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_AlgorithmicProblem {
            get {
                return ResourceManager.GetString("ImageProcessingException_AlgorithmicProblem", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_CannotCreateOutputFile {
            get {
                return ResourceManager.GetString("ImageProcessingException_CannotCreateOutputFile", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_CannotProcessColorImages {
            get {
                return ResourceManager.GetString("ImageProcessingException_CannotProcessColorImages", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_CannotProcessImagesContainingNaNValues {
            get {
                return ResourceManager.GetString("ImageProcessingException_CannotProcessImagesContainingNaNValues", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_CannotProcessMultiBlockImages {
            get {
                return ResourceManager.GetString("ImageProcessingException_CannotProcessMultiBlockImages", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_CreateSubset_EmptySubset {
            get {
                return ResourceManager.GetString("ImageProcessingException_CreateSubset_EmptySubset", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_CreateSubset_InputBroken {
            get {
                return ResourceManager.GetString("ImageProcessingException_CreateSubset_InputBroken", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_CreateSubset_VT2SameTiles {
            get {
                return ResourceManager.GetString("ImageProcessingException_CreateSubset_VT2SameTiles", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_ErrorInSubroutine {
            get {
                return ResourceManager.GetString("ImageProcessingException_ErrorInSubroutine", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_FailedToLockImage {
            get {
                return ResourceManager.GetString("ImageProcessingException_FailedToLockImage", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_HeterogenousImagesCannotBeProcessed {
            get {
                return ResourceManager.GetString("ImageProcessingException_HeterogenousImagesCannotBeProcessed", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_ImageCannotBeAccessed {
            get {
                return ResourceManager.GetString("ImageProcessingException_ImageCannotBeAccessed", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_ImageIsLocked {
            get {
                return ResourceManager.GetString("ImageProcessingException_ImageIsLocked", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_ImageTooBig {
            get {
                return ResourceManager.GetString("ImageProcessingException_ImageTooBig", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InputAndOutputMayNotBeTheSameImage {
            get {
                return ResourceManager.GetString("ImageProcessingException_InputAndOutputMayNotBeTheSameImage", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InputIsMosaic {
            get {
                return ResourceManager.GetString("ImageProcessingException_InputIsMosaic", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InputIsMultiChannel {
            get {
                return ResourceManager.GetString("ImageProcessingException_InputIsMultiChannel", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InputIsTStack {
            get {
                return ResourceManager.GetString("ImageProcessingException_InputIsTStack", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InputIsZStack {
            get {
                return ResourceManager.GetString("ImageProcessingException_InputIsZStack", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InputNoMosaic {
            get {
                return ResourceManager.GetString("ImageProcessingException_InputNoMosaic", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InputNoMultiChannel {
            get {
                return ResourceManager.GetString("ImageProcessingException_InputNoMultiChannel", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InputNoTStack {
            get {
                return ResourceManager.GetString("ImageProcessingException_InputNoTStack", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InputNoZStack {
            get {
                return ResourceManager.GetString("ImageProcessingException_InputNoZStack", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_InternalException {
            get {
                return ResourceManager.GetString("ImageProcessingException_InternalException", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_IoErrorWithFile {
            get {
                return ResourceManager.GetString("ImageProcessingException_IoErrorWithFile", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_MixedImageTypes {
            get {
                return ResourceManager.GetString("ImageProcessingException_MixedImageTypes", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_NotEnoughMemory {
            get {
                return ResourceManager.GetString("ImageProcessingException_NotEnoughMemory", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_OutputImageIsNotWritable {
            get {
                return ResourceManager.GetString("ImageProcessingException_OutputImageIsNotWritable", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_PixelBufferTooBig {
            get {
                return ResourceManager.GetString("ImageProcessingException_PixelBufferTooBig", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_TooManyInputs {
            get {
                return ResourceManager.GetString("ImageProcessingException_TooManyInputs", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_TooManyOutputs {
            get {
                return ResourceManager.GetString("ImageProcessingException_TooManyOutputs", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_UnauthorizedAccess {
            get {
                return ResourceManager.GetString("ImageProcessingException_UnauthorizedAccess", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_UnsupportedInputPixelType {
            get {
                return ResourceManager.GetString("ImageProcessingException_UnsupportedInputPixelType", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_UnsupportedInputType {
            get {
                return ResourceManager.GetString("ImageProcessingException_UnsupportedInputType", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_UnsupportedOutputPixelType {
            get {
                return ResourceManager.GetString("ImageProcessingException_UnsupportedOutputPixelType", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_UnsupportedOutputType {
            get {
                return ResourceManager.GetString("ImageProcessingException_UnsupportedOutputType", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_UnsupportedParameterValue {
            get {
                return ResourceManager.GetString("ImageProcessingException_UnsupportedParameterValue", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_WrongArrayLength {
            get {
                return ResourceManager.GetString("ImageProcessingException_WrongArrayLength", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_WrongInputPixelType {
            get {
                return ResourceManager.GetString("ImageProcessingException_WrongInputPixelType", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_WrongInputSize {
            get {
                return ResourceManager.GetString("ImageProcessingException_WrongInputSize", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_WrongInputSize1 {
            get {
                return ResourceManager.GetString("ImageProcessingException_WrongInputSize1", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_WrongOutputPixelType {
            get {
                return ResourceManager.GetString("ImageProcessingException_WrongOutputPixelType", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_WrongOutputSize {
            get {
                return ResourceManager.GetString("ImageProcessingException_WrongOutputSize", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_WrongOutputSize2 {
            get {
                return ResourceManager.GetString("ImageProcessingException_WrongOutputSize2", resourceCulture);
            }
        }
        
        internal static string ImageProcessingException_WrongParameterProperty {
            get {
                return ResourceManager.GetString("ImageProcessingException_WrongParameterProperty", resourceCulture);
            }
        }
        
        internal static string IndexedName_AcquisitionImagePrefix {
            get {
                return ResourceManager.GetString("IndexedName_AcquisitionImagePrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_BatchResultPrefix {
            get {
                return ResourceManager.GetString("IndexedName_BatchResultPrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_ContinuousPrefix {
            get {
                return ResourceManager.GetString("IndexedName_ContinuousPrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_ExperimentPrefix {
            get {
                return ResourceManager.GetString("IndexedName_ExperimentPrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_FunctionPrefix {
            get {
                return ResourceManager.GetString("IndexedName_FunctionPrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_ImagePrefix {
            get {
                return ResourceManager.GetString("IndexedName_ImagePrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_LivePrefix {
            get {
                return ResourceManager.GetString("IndexedName_LivePrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_MacroPrefix {
            get {
                return ResourceManager.GetString("IndexedName_MacroPrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_MeasurementPrefix {
            get {
                return ResourceManager.GetString("IndexedName_MeasurementPrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_MEDFSnapPrefix {
            get {
                return ResourceManager.GetString("IndexedName_MEDFSnapPrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_MEDFZStackPrefix {
            get {
                return ResourceManager.GetString("IndexedName_MEDFZStackPrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_MoviePrefix {
            get {
                return ResourceManager.GetString("IndexedName_MoviePrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_MultiImagePrefix {
            get {
                return ResourceManager.GetString("IndexedName_MultiImagePrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_SnapPrefix {
            get {
                return ResourceManager.GetString("IndexedName_SnapPrefix", resourceCulture);
            }
        }
        
        internal static string IndexedName_TablePrefix {
            get {
                return ResourceManager.GetString("IndexedName_TablePrefix", resourceCulture);
            }
        }
        
        internal static string Instrument_AiryScanMicroscope {
            get {
                return ResourceManager.GetString("Instrument_AiryScanMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_ConfocalMicroscope {
            get {
                return ResourceManager.GetString("Instrument_ConfocalMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_ConventionalMicroscope {
            get {
                return ResourceManager.GetString("Instrument_ConventionalMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_DICMicroscope {
            get {
                return ResourceManager.GetString("Instrument_DICMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_FourPiMicroscope {
            get {
                return ResourceManager.GetString("Instrument_FourPiMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_LightFieldMicroscope {
            get {
                return ResourceManager.GetString("Instrument_LightFieldMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_LocalizationMicroscope {
            get {
                return ResourceManager.GetString("Instrument_LocalizationMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_MultiModalMicroscope {
            get {
                return ResourceManager.GetString("Instrument_MultiModalMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_MultiPhotonMicroscope {
            get {
                return ResourceManager.GetString("Instrument_MultiPhotonMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_NLOMicroscope {
            get {
                return ResourceManager.GetString("Instrument_NLOMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_Other {
            get {
                return ResourceManager.GetString("Instrument_Other", resourceCulture);
            }
        }
        
        internal static string Instrument_SIMMicroscope {
            get {
                return ResourceManager.GetString("Instrument_SIMMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_SimSrMicroscope {
            get {
                return ResourceManager.GetString("Instrument_SimSrMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_SPIMMicroscope {
            get {
                return ResourceManager.GetString("Instrument_SPIMMicroscope", resourceCulture);
            }
        }
        
        internal static string Instrument_WavefrontCodedMicroscope {
            get {
                return ResourceManager.GetString("Instrument_WavefrontCodedMicroscope", resourceCulture);
            }
        }
        
        internal static string InvalidOperationException_NotEnoughDataForReflectBorderMessage {
            get {
                return ResourceManager.GetString("InvalidOperationException_NotEnoughDataForReflectBorderMessage", resourceCulture);
            }
        }
        
        internal static string Labscope_OVERLAY_GRID_DIVISION {
            get {
                return ResourceManager.GetString("Labscope_OVERLAY_GRID_DIVISION", resourceCulture);
            }
        }
        
        internal static string LightSourceSettingsMetadata_Calibrated {
            get {
                return ResourceManager.GetString("LightSourceSettingsMetadata_Calibrated", resourceCulture);
            }
        }
        
        internal static string LightSourceSettingsMetadata_DegreeSign {
            get {
                return ResourceManager.GetString("LightSourceSettingsMetadata_DegreeSign", resourceCulture);
            }
        }
        
        internal static string LightSourceSettingsMetadata_Infinity {
            get {
                return ResourceManager.GetString("LightSourceSettingsMetadata_Infinity", resourceCulture);
            }
        }
        
        internal static string LightSourceSettingsMetadata_NotCalibrated {
            get {
                return ResourceManager.GetString("LightSourceSettingsMetadata_NotCalibrated", resourceCulture);
            }
        }
        
        internal static string LightSourceSettingsMetadata_TIRFDirectionEpi {
            get {
                return ResourceManager.GetString("LightSourceSettingsMetadata_TIRFDirectionEpi", resourceCulture);
            }
        }
        
        internal static string LightSourceSettingsMetadata_TIRFDirectionLeft {
            get {
                return ResourceManager.GetString("LightSourceSettingsMetadata_TIRFDirectionLeft", resourceCulture);
            }
        }
        
        internal static string LightSourceSettingsMetadata_TIRFDirectionRight {
            get {
                return ResourceManager.GetString("LightSourceSettingsMetadata_TIRFDirectionRight", resourceCulture);
            }
        }
        
        internal static string MbIDDimesionControl_DimSliderLabel {
            get {
                return ResourceManager.GetString("MbIDDimesionControl_DimSliderLabel", resourceCulture);
            }
        }
        
        internal static string MuSpim_BeamModifier_Attenuated {
            get {
                return ResourceManager.GetString("MuSpim_BeamModifier_Attenuated", resourceCulture);
            }
        }
        
        internal static string MuSpim_BeamModifier_Corrected {
            get {
                return ResourceManager.GetString("MuSpim_BeamModifier_Corrected", resourceCulture);
            }
        }
        
        internal static string NoValidScalingInformationMessage {
            get {
                return ResourceManager.GetString("NoValidScalingInformationMessage", resourceCulture);
            }
        }
        
        internal static string OMEProcessingException_OMEImportFormat {
            get {
                return ResourceManager.GetString("OMEProcessingException_OMEImportFormat", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_TimeUnitDay {
            get {
                return ResourceManager.GetString("PaletteGraphics_TimeUnitDay", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_TimeUnitDays {
            get {
                return ResourceManager.GetString("PaletteGraphics_TimeUnitDays", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_TimeUnitHours {
            get {
                return ResourceManager.GetString("PaletteGraphics_TimeUnitHours", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_TimeUnitMilliseconds {
            get {
                return ResourceManager.GetString("PaletteGraphics_TimeUnitMilliseconds", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_TimeUnitMinutes {
            get {
                return ResourceManager.GetString("PaletteGraphics_TimeUnitMinutes", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_TimeUnitSeconds {
            get {
                return ResourceManager.GetString("PaletteGraphics_TimeUnitSeconds", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_ZUnitMeters {
            get {
                return ResourceManager.GetString("PaletteGraphics_ZUnitMeters", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_ZUnitMicrometers {
            get {
                return ResourceManager.GetString("PaletteGraphics_ZUnitMicrometers", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_ZUnitMillimeters {
            get {
                return ResourceManager.GetString("PaletteGraphics_ZUnitMillimeters", resourceCulture);
            }
        }
        
        internal static string PaletteGraphics_ZUnitNanometers {
            get {
                return ResourceManager.GetString("PaletteGraphics_ZUnitNanometers", resourceCulture);
            }
        }
        
        internal static string PinholeGeometry_Circular {
            get {
                return ResourceManager.GetString("PinholeGeometry_Circular", resourceCulture);
            }
        }
        
        internal static string PinholeGeometry_Other {
            get {
                return ResourceManager.GetString("PinholeGeometry_Other", resourceCulture);
            }
        }
        
        internal static string PinholeGeometry_Slit {
            get {
                return ResourceManager.GetString("PinholeGeometry_Slit", resourceCulture);
            }
        }
        
        internal static string Processing_OmeTiffExport_NotSupportedUnits {
            get {
                return ResourceManager.GetString("Processing.OmeTiffExport_NotSupportedUnits", resourceCulture);
            }
        }
        
        internal static string Processing_ProgressJobNameFromFunctionNameAndInput {
            get {
                return ResourceManager.GetString("Processing_ProgressJobNameFromFunctionNameAndInput", resourceCulture);
            }
        }
        
        internal static string ProcessingDimension_Dimension3rd {
            get {
                return ResourceManager.GetString("ProcessingDimension_Dimension3rd", resourceCulture);
            }
        }
        
        internal static string ProcessingFunctionNames_CreateSubsetKeepStructure {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_CreateSubsetKeepStructure", resourceCulture);
            }
        }
        
        internal static string PSFDimension_AxialXZSection {
            get {
                return ResourceManager.GetString("PSFDimension_AxialXZSection", resourceCulture);
            }
        }
        
        internal static string PSFDimension_AxialZYSection {
            get {
                return ResourceManager.GetString("PSFDimension_AxialZYSection", resourceCulture);
            }
        }
        
        internal static string PSFDimension_Other {
            get {
                return ResourceManager.GetString("PSFDimension_Other", resourceCulture);
            }
        }
        
        internal static string PSFDimension_ThreeDimensional {
            get {
                return ResourceManager.GetString("PSFDimension_ThreeDimensional", resourceCulture);
            }
        }
        
        internal static string PSFDimension_TransverseSection {
            get {
                return ResourceManager.GetString("PSFDimension_TransverseSection", resourceCulture);
            }
        }
        
        internal static string PSFSource_Estimated {
            get {
                return ResourceManager.GetString("PSFSource_Estimated", resourceCulture);
            }
        }
        
        internal static string PSFSource_External {
            get {
                return ResourceManager.GetString("PSFSource_External", resourceCulture);
            }
        }
        
        internal static string PSFSource_Other {
            get {
                return ResourceManager.GetString("PSFSource_Other", resourceCulture);
            }
        }
        
        internal static string PSFSource_ScalarTheory {
            get {
                return ResourceManager.GetString("PSFSource_ScalarTheory", resourceCulture);
            }
        }
        
        internal static string PSFSource_VectorialTheory {
            get {
                return ResourceManager.GetString("PSFSource_VectorialTheory", resourceCulture);
            }
        }
        
        internal static string PSFType_APSF {
            get {
                return ResourceManager.GetString("PSFType_APSF", resourceCulture);
            }
        }
        
        internal static string PSFType_APSF1 {
            get {
                return ResourceManager.GetString("PSFType_APSF1", resourceCulture);
            }
        }
        
        internal static string PSFType_CTF {
            get {
                return ResourceManager.GetString("PSFType_CTF", resourceCulture);
            }
        }
        
        internal static string PSFType_CTF1 {
            get {
                return ResourceManager.GetString("PSFType_CTF1", resourceCulture);
            }
        }
        
        internal static string PSFType_OTF {
            get {
                return ResourceManager.GetString("PSFType_OTF", resourceCulture);
            }
        }
        
        internal static string PSFType_OTF__Polar {
            get {
                return ResourceManager.GetString("PSFType_OTF, Polar", resourceCulture);
            }
        }
        
        internal static string PSFType_OTF__Polar1 {
            get {
                return ResourceManager.GetString("PSFType_OTF, Polar1", resourceCulture);
            }
        }
        
        internal static string PSFType_OTF1 {
            get {
                return ResourceManager.GetString("PSFType_OTF1", resourceCulture);
            }
        }
        
        internal static string PSFType_Other {
            get {
                return ResourceManager.GetString("PSFType_Other", resourceCulture);
            }
        }
        
        internal static string PSFType_Other1 {
            get {
                return ResourceManager.GetString("PSFType_Other1", resourceCulture);
            }
        }
        
        internal static string PSFType_Polar {
            get {
                return ResourceManager.GetString("PSFType_Polar", resourceCulture);
            }
        }
        
        internal static string PSFType_Polar1 {
            get {
                return ResourceManager.GetString("PSFType_Polar1", resourceCulture);
            }
        }
        
        internal static string PSFType_PSF {
            get {
                return ResourceManager.GetString("PSFType_PSF", resourceCulture);
            }
        }
        
        internal static string PSFType_PSF__Polar {
            get {
                return ResourceManager.GetString("PSFType_PSF, Polar", resourceCulture);
            }
        }
        
        internal static string PSFType_PSF__Polar1 {
            get {
                return ResourceManager.GetString("PSFType_PSF, Polar1", resourceCulture);
            }
        }
        
        internal static string PSFType_PSF1 {
            get {
                return ResourceManager.GetString("PSFType_PSF1", resourceCulture);
            }
        }
        
        internal static string PSFType_SliceCTF {
            get {
                return ResourceManager.GetString("PSFType_SliceCTF", resourceCulture);
            }
        }
        
        internal static string PSFType_SliceCTF1 {
            get {
                return ResourceManager.GetString("PSFType_SliceCTF1", resourceCulture);
            }
        }
        
        internal static string PSFType_SliceOTF {
            get {
                return ResourceManager.GetString("PSFType_SliceOTF", resourceCulture);
            }
        }
        
        internal static string PSFType_SliceOTF__Polar {
            get {
                return ResourceManager.GetString("PSFType_SliceOTF, Polar", resourceCulture);
            }
        }
        
        internal static string PSFType_SliceOTF__Polar1 {
            get {
                return ResourceManager.GetString("PSFType_SliceOTF, Polar1", resourceCulture);
            }
        }
        
        internal static string PSFType_SliceOTF1 {
            get {
                return ResourceManager.GetString("PSFType_SliceOTF1", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_Annular {
            get {
                return ResourceManager.GetString("PupilGeometry_Annular", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_Annular1 {
            get {
                return ResourceManager.GetString("PupilGeometry_Annular1", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_Circular {
            get {
                return ResourceManager.GetString("PupilGeometry_Circular", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_Circular1 {
            get {
                return ResourceManager.GetString("PupilGeometry_Circular1", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_Other {
            get {
                return ResourceManager.GetString("PupilGeometry_Other", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_Other1 {
            get {
                return ResourceManager.GetString("PupilGeometry_Other1", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_PhaseRing0 {
            get {
                return ResourceManager.GetString("PupilGeometry_PhaseRing0", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_PhaseRing01 {
            get {
                return ResourceManager.GetString("PupilGeometry_PhaseRing01", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_PhaseRing1 {
            get {
                return ResourceManager.GetString("PupilGeometry_PhaseRing1", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_PhaseRing11 {
            get {
                return ResourceManager.GetString("PupilGeometry_PhaseRing11", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_PhaseRing2 {
            get {
                return ResourceManager.GetString("PupilGeometry_PhaseRing2", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_PhaseRing21 {
            get {
                return ResourceManager.GetString("PupilGeometry_PhaseRing21", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_PhaseRing3 {
            get {
                return ResourceManager.GetString("PupilGeometry_PhaseRing3", resourceCulture);
            }
        }
        
        internal static string PupilGeometry_PhaseRing31 {
            get {
                return ResourceManager.GetString("PupilGeometry_PhaseRing31", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_ButtonContinue {
            get {
                return ResourceManager.GetString("PyramidTrigger_ButtonContinue", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_CancelOpen {
            get {
                return ResourceManager.GetString("PyramidTrigger_CancelOpen", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_InfoMessage {
            get {
                return ResourceManager.GetString("PyramidTrigger_InfoMessage", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_InfoMessageBlack {
            get {
                return ResourceManager.GetString("PyramidTrigger_InfoMessageBlack", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_InfoTitle {
            get {
                return ResourceManager.GetString("PyramidTrigger_InfoTitle", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_InfoTitleBlack {
            get {
                return ResourceManager.GetString("PyramidTrigger_InfoTitleBlack", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_MessageFormat {
            get {
                return ResourceManager.GetString("PyramidTrigger_MessageFormat", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_OptionNo {
            get {
                return ResourceManager.GetString("PyramidTrigger_OptionNo", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_OptionYes {
            get {
                return ResourceManager.GetString("PyramidTrigger_OptionYes", resourceCulture);
            }
        }
        
        internal static string PyramidTrigger_Title {
            get {
                return ResourceManager.GetString("PyramidTrigger_Title", resourceCulture);
            }
        }
        
        internal static string S_All {
            get {
                return ResourceManager.GetString("S_All", resourceCulture);
            }
        }
        
        internal static string S_Block {
            get {
                return ResourceManager.GetString("S_Block", resourceCulture);
            }
        }
        
        internal static string S_Channel {
            get {
                return ResourceManager.GetString("S_Channel", resourceCulture);
            }
        }
        
        internal static string S_Channels {
            get {
                return ResourceManager.GetString("S_Channels", resourceCulture);
            }
        }
        
        internal static string S_Illumination {
            get {
                return ResourceManager.GetString("S_Illumination", resourceCulture);
            }
        }
        
        internal static string S_Phase {
            get {
                return ResourceManager.GetString("S_Phase", resourceCulture);
            }
        }
        
        internal static string S_Rotation {
            get {
                return ResourceManager.GetString("S_Rotation", resourceCulture);
            }
        }
        
        internal static string S_Scene {
            get {
                return ResourceManager.GetString("S_Scene", resourceCulture);
            }
        }
        
        internal static string S_Scenes {
            get {
                return ResourceManager.GetString("S_Scenes", resourceCulture);
            }
        }
        
        internal static string S_Time {
            get {
                return ResourceManager.GetString("S_Time", resourceCulture);
            }
        }
        
        internal static string S_View {
            get {
                return ResourceManager.GetString("S_View", resourceCulture);
            }
        }
        
        internal static string S_X_Position {
            get {
                return ResourceManager.GetString("S_X_Position", resourceCulture);
            }
        }
        
        internal static string S_X_Positions {
            get {
                return ResourceManager.GetString("S_X_Positions", resourceCulture);
            }
        }
        
        internal static string S_Y_Position {
            get {
                return ResourceManager.GetString("S_Y_Position", resourceCulture);
            }
        }
        
        internal static string S_Y_Positions {
            get {
                return ResourceManager.GetString("S_Y_Positions", resourceCulture);
            }
        }
        
        internal static string S_Z_Position {
            get {
                return ResourceManager.GetString("S_Z_Position", resourceCulture);
            }
        }
        
        internal static string S_Z_Positions {
            get {
                return ResourceManager.GetString("S_Z_Positions", resourceCulture);
            }
        }
        
        internal static string ScaleBarGraphics_AbsoluteDistance {
            get {
                return ResourceManager.GetString("ScaleBarGraphics_AbsoluteDistance", resourceCulture);
            }
        }
        
        internal static string ScaleBarGraphics_RelativeDistance {
            get {
                return ResourceManager.GetString("ScaleBarGraphics_RelativeDistance", resourceCulture);
            }
        }
        
        internal static string Security_AdminGroup {
            get {
                return ResourceManager.GetString("Security_AdminGroup", resourceCulture);
            }
        }
        
        internal static string Security_AdminGroup_Desc {
            get {
                return ResourceManager.GetString("Security_AdminGroup.Desc", resourceCulture);
            }
        }
        
        internal static string Security_AdminUser {
            get {
                return ResourceManager.GetString("Security_AdminUser", resourceCulture);
            }
        }
        
        internal static string Security_AdminUser_Desc {
            get {
                return ResourceManager.GetString("Security_AdminUser.Desc", resourceCulture);
            }
        }
        
        internal static string Storage_ArgumentException_ParameterEmpty {
            get {
                return ResourceManager.GetString("Storage_ArgumentException_ParameterEmpty", resourceCulture);
            }
        }
        
        internal static string Storage_ContainerMoveOperationNotSupported {
            get {
                return ResourceManager.GetString("Storage_ContainerMoveOperationNotSupported", resourceCulture);
            }
        }
        
        internal static string Storage_GenericStorageNotSupported {
            get {
                return ResourceManager.GetString("Storage_GenericStorageNotSupported", resourceCulture);
            }
        }
        
        internal static string Storage_StorageComponentNotFoundException {
            get {
                return ResourceManager.GetString("Storage_StorageComponentNotFoundException", resourceCulture);
            }
        }
        
        internal static string Storage_StorageException_CannotMoveContainerIntoOwnSubcontainer {
            get {
                return ResourceManager.GetString("Storage_StorageException_CannotMoveContainerIntoOwnSubcontainer", resourceCulture);
            }
        }
        
        internal static string Storage_StorageException_ItemAlreadyExists {
            get {
                return ResourceManager.GetString("Storage_StorageException_ItemAlreadyExists", resourceCulture);
            }
        }
        
        internal static string Storage_StorageException_LocationAlreadyOccupiedByContainer {
            get {
                return ResourceManager.GetString("Storage_StorageException_LocationAlreadyOccupiedByContainer", resourceCulture);
            }
        }
        
        internal static string Storage_StorageException_LocationAlreadyOccupiedByItem {
            get {
                return ResourceManager.GetString("Storage_StorageException_LocationAlreadyOccupiedByItem", resourceCulture);
            }
        }
        
        internal static string Storage_StorageException_MovingOperationNotSupported {
            get {
                return ResourceManager.GetString("Storage_StorageException_MovingOperationNotSupported", resourceCulture);
            }
        }
        
        internal static string Storage_StorageException_SourceAndDestinationMustNotBeEqual {
            get {
                return ResourceManager.GetString("Storage_StorageException_SourceAndDestinationMustNotBeEqual", resourceCulture);
            }
        }
        
        internal static string Storage_StorageException_StreamAlreadyOpened {
            get {
                return ResourceManager.GetString("Storage_StorageException_StreamAlreadyOpened", resourceCulture);
            }
        }
        
        internal static string Storage_StorageException_UriResolverNotFound {
            get {
                return ResourceManager.GetString("Storage_StorageException_UriResolverNotFound", resourceCulture);
            }
        }
        
        internal static string Storage_StorageExceptionUnsafeStreamAccessNotSupported {
            get {
                return ResourceManager.GetString("Storage_StorageExceptionUnsafeStreamAccessNotSupported", resourceCulture);
            }
        }
        
        internal static string TableDocument_IllegalCSVFormat {
            get {
                return ResourceManager.GetString("TableDocument_IllegalCSVFormat", resourceCulture);
            }
        }
        
        internal static string TEST {
            get {
                return ResourceManager.GetString("TEST", resourceCulture);
            }
        }
        
        internal static string TEST2 {
            get {
                return ResourceManager.GetString("TEST2", resourceCulture);
            }
        }
        
        internal static string TEST3 {
            get {
                return ResourceManager.GetString("TEST3", resourceCulture);
            }
        }
        
        internal static string TotalTimeDefinition_TotalTime {
            get {
                return ResourceManager.GetString("TotalTimeDefinition_TotalTime", resourceCulture);
            }
        }
        
        internal static string UnitName_Micrometers {
            get {
                return ResourceManager.GetString("UnitName_Micrometers", resourceCulture);
            }
        }
        
        internal static string UserAndGroupManagementViewModel_ExportFail {
            get {
                return ResourceManager.GetString("UserAndGroupManagementViewModel_ExportFail", resourceCulture);
            }
        }
        
        internal static string UserAndGroupManagementViewModel_ExportOk {
            get {
                return ResourceManager.GetString("UserAndGroupManagementViewModel_ExportOk", resourceCulture);
            }
        }
        
        internal static string UserAndGroupManagementViewModel_ImportMissingFiles {
            get {
                return ResourceManager.GetString("UserAndGroupManagementViewModel_ImportMissingFiles", resourceCulture);
            }
        }
        
        internal static string UserAndGroupManagementViewModel_ImportResult {
            get {
                return ResourceManager.GetString("UserAndGroupManagementViewModel_ImportResult", resourceCulture);
            }
        }
        
        internal static string UserAndGroupManagementViewModel_ImportSigFileIncorrect {
            get {
                return ResourceManager.GetString("UserAndGroupManagementViewModel_ImportSigFileIncorrect", resourceCulture);
            }
        }
        
        internal static string UserAndGroupManagementViewModel_IOException {
            get {
                return ResourceManager.GetString("UserAndGroupManagementViewModel_IOException", resourceCulture);
            }
        }
        
        internal static string UserAndGroupManagementViewModel_OverwriteQuestion {
            get {
                return ResourceManager.GetString("UserAndGroupManagementViewModel_OverwriteQuestion", resourceCulture);
            }
        }
        
        internal static string UserAndGroupManagementViewModel_SigFileNotFoundException {
            get {
                return ResourceManager.GetString("UserAndGroupManagementViewModel_SigFileNotFoundException", resourceCulture);
            }
        }
        
        internal static string UserAndGroupManagementViewModel_UnAuthorizedAccessException {
            get {
                return ResourceManager.GetString("UserAndGroupManagementViewModel_UnAuthorizedAccessException", resourceCulture);
            }
        }
        
        internal static string UserInformation_PossibleSolutionTitle {
            get {
                return ResourceManager.GetString("UserInformation_PossibleSolutionTitle", resourceCulture);
            }
        }
        
        internal static string UserInformationControl_ButtonOK {
            get {
                return ResourceManager.GetString("UserInformationControl_ButtonOK", resourceCulture);
            }
        }
        
        internal static string UserLoginDialog_AccountNotExistingShortMessage {
            get {
                return ResourceManager.GetString("UserLoginDialog_AccountNotExistingShortMessage", resourceCulture);
            }
        }
        
        internal static string UserLoginDialog_ErrorInUnlock {
            get {
                return ResourceManager.GetString("UserLoginDialog_ErrorInUnlock", resourceCulture);
            }
        }
        
        internal static string UserLoginDialog_InvalidPasswordMessage {
            get {
                return ResourceManager.GetString("UserLoginDialog_InvalidPasswordMessage", resourceCulture);
            }
        }
        
        internal static string UserLoginDialog_SuccessfulUnlock {
            get {
                return ResourceManager.GetString("UserLoginDialog_SuccessfulUnlock", resourceCulture);
            }
        }
        
        internal static string UserLoginDialog_UserHasNotUserManagementPrivilege {
            get {
                return ResourceManager.GetString("UserLoginDialog_UserHasNotUserManagementPrivilege", resourceCulture);
            }
        }
        
        internal static string Users_CommonPasswordsFileMissing {
            get {
                return ResourceManager.GetString("Users_CommonPasswordsFileMissing", resourceCulture);
            }
        }
        
        internal static string Users_NewPasswordNotValid {
            get {
                return ResourceManager.GetString("Users_NewPasswordNotValid", resourceCulture);
            }
        }
        
        internal static string Users_PasswordFileNotExists {
            get {
                return ResourceManager.GetString("Users_PasswordFileNotExists", resourceCulture);
            }
        }
        
        internal static string Users_PasswordInCommonPasswordList {
            get {
                return ResourceManager.GetString("Users_PasswordInCommonPasswordList", resourceCulture);
            }
        }
        
        internal static string Users_PasswordMinimumDigit {
            get {
                return ResourceManager.GetString("Users_PasswordMinimumDigit", resourceCulture);
            }
        }
        
        internal static string Users_PasswordMinimumLength {
            get {
                return ResourceManager.GetString("Users_PasswordMinimumLength", resourceCulture);
            }
        }
        
        internal static string Users_PasswordMinimumLowerCase {
            get {
                return ResourceManager.GetString("Users_PasswordMinimumLowerCase", resourceCulture);
            }
        }
        
        internal static string Users_PasswordMinimumSpecial {
            get {
                return ResourceManager.GetString("Users_PasswordMinimumSpecial", resourceCulture);
            }
        }
        
        internal static string Users_PasswordMinimumUpperCase {
            get {
                return ResourceManager.GetString("Users_PasswordMinimumUpperCase", resourceCulture);
            }
        }
        
        internal static string Users_PasswordNotEqualToUserName {
            get {
                return ResourceManager.GetString("Users_PasswordNotEqualToUserName", resourceCulture);
            }
        }
        
        internal static string Users_PasswordRecentlyUsed {
            get {
                return ResourceManager.GetString("Users_PasswordRecentlyUsed", resourceCulture);
            }
        }
        
        internal static string Users_PasswordsIdenticalMessage {
            get {
                return ResourceManager.GetString("Users_PasswordsIdenticalMessage", resourceCulture);
            }
        }
        
        internal static string Users_RulesDefinedForPassword {
            get {
                return ResourceManager.GetString("Users_RulesDefinedForPassword", resourceCulture);
            }
        }
        
        internal static string WindowButtonsControl_No {
            get {
                return ResourceManager.GetString("WindowButtonsControl_No", resourceCulture);
            }
        }
        
        internal static string WindowButtonsControl_Yes {
            get {
                return ResourceManager.GetString("WindowButtonsControl_Yes", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_SpecialFolder_ProgramDocuments {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_SpecialFolder_ProgramDocuments", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_SpecialFolder_ProgramTemplates {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_SpecialFolder_ProgramTemplates", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_SpecialFolder_UserDocuments {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_SpecialFolder_UserDocuments", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_SpecialFolder_UserTemplates {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_SpecialFolder_UserTemplates", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_SpecialFolder_WorkgroupDocuments {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_SpecialFolder_WorkgroupDocuments", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_SpecialFolder_WorkgroupTemplates {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_SpecialFolder_WorkgroupTemplates", resourceCulture);
            }
        }
        
        internal static string ZStackOrientation_Ascending {
            get {
                return ResourceManager.GetString("ZStackOrientation_Ascending", resourceCulture);
            }
        }
        
        internal static string ZStackOrientation_Descending {
            get {
                return ResourceManager.GetString("ZStackOrientation_Descending", resourceCulture);
            }
        }
        
        internal static string ZStackOrientation_Unknown {
            get {
                return ResourceManager.GetString("ZStackOrientation_Unknown", resourceCulture);
            }
        }
    }
}
