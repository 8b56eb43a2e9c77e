namespace calnera.analysis.design
{
    /// <summary>
    /// Pipeline specification categories / group ids for operations.
    /// These ids are used to organize operations in the pipeline design GUI's toolbox.
    /// Custom categories which are not defined in this class can be used as well but will
    /// always be displayed in front of the standard categories defined in this class.
    /// </summary>
    public static class PipelineSpecCategory
    {
        /// <summary>
        /// These strings are saved as group ids, so renaming one breaks the grouping of existing
        /// operations.
        /// </summary>
        public const string VoxelStandardization = "Voxel_Standardization";
        public const string VoxelEnhancements    = "Voxel_Enhancements";
        public const string VoxelModification    = "Voxel_Modification";
        public const string VoxelDetection       = "Voxel_Detection";
        public const string VoxelSpecial         = "Voxel_Special"; // e.g.: operations, which require Voxel input, but do not produce Voxel output and don't fit into any other category.
        public const string VoxelDeprecated      = "Voxel_Deprecated";

        /// <summary>
        /// Object generation categories, for operations that produce objects.
        /// </summary>
        public const string ObjectGenSimple     = "ObjectGen_Simple";
        public const string ObjectGenSmart      = "ObjectGen_Smart";
        public const string ObjectGenImport     = "ObjectGen_Import";
        public const string ObjectGenSpecial    = "ObjectGen_Special"; // e.g.: CreateObject with no input
        public const string ObjectGenDeprecated = "ObjectGen_Deprecated";

        /// <summary>
        /// Categories for operations that consume existing objects.
        /// </summary>
        public const string UseObjectsClassification = "UseObjects_Classification";
        public const string UseObjectsRelationships  = "UseObjects_Relationships";
        public const string UseObjectsModification   = "UseObjects_Modification";
        public const string UseObjectsSpecial        = "UseObjects_Special"; // e.g.: Objects With Labels, "Descriptors" or "Create Object Set"
        public const string UseObjectsDeprecated     = "UseObjects_Deprecated";
    }
}
