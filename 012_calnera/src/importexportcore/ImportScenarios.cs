/*
 * Holds the shared prototype scenarios as static readonly instances, one set for single-input
 * layouts and one for multi-input layouts. Each AddAll adds the same instances in a fixed order,
 * so callers receive shared prototypes. Per-problem copies come from CreateInstance.
 */
using importexportcore.util;
using System.Collections.Generic;
using calnera.MediaHandler;

namespace importexportcore
{
    public static class SimpleImportScenarios
    {
        /// <summary>
        /// A second call on the same collection adds the same references again, unless the
        /// collection itself rejects them.
        /// </summary>
        public static void AddAll(System.Collections.Generic.ICollection<importexportcore.ImportScenario> collection)
        {
            collection.Add(Default);
            collection.Add(AsPlanes);
            collection.Add(AsFrames);
            collection.Add(AsChannels);
        }
        public static readonly ImportScenario Default = new DefaultScenario();

        public static readonly ImportScenario AsPlanes = new ImagesAsPlanesScenario();

        public static readonly ImportScenario AsFrames = new ImagesAsFramesScenario();

        public static readonly ImportScenario AsChannels = new ImagesAsChannelsScenario();
    }

    public static class ComplexImportScenarios
    {
        /// <summary>
        /// StitchWellFields is added before ScopesAsScopesAdditional. The latter only matches
        /// problems that StitchWellFields also matches.
        /// </summary>
        public static void AddAll(System.Collections.Generic.ICollection<importexportcore.ImportScenario> collection)
        {
            collection.Add(ScopesAsPlanes);
            collection.Add(ScopesAsFrames);
            collection.Add(ScopesAsChannels);
            collection.Add(ScopesAsScopes);
            collection.Add(StitchWellFields);
            collection.Add(ScopesAsScopesAdditional);
        }

        public static readonly ImportScenario ScopesAsPlanes = new ScopesAsPlanesScenario();

        public static readonly ImportScenario ScopesAsFrames = new ScopesAsFramesScenario();

        public static readonly ImportScenario ScopesAsChannels = new ScopesAsChannelsScenario();

        public static readonly ImportScenario ScopesAsScopes = new ScopesAsScopesScenario();

        public static readonly ImportScenario ScopesAsScopesAdditional = new ScopesAsScopesAdditionalScenario();

        public static readonly ImportScenario StitchWellFields = new StitchWellFieldsScenario();

    }
}
