/*
 * Declares a deep-learning operation whose model is identified by an optional Guid, a name and
 * metadata, on top of the base operation contract.
 */
using calnera.analysis.operations.dl;
using System;

namespace calnera.analysis.DL.docker
{
    public interface IDLContainerOperation : IDLOperation
    {
        /// <summary>
        /// optional
        /// </summary>
        Guid? ModelId { get; set; }
        string ModelName { get; set; }

        AIModelMetadata AIModelMetadata { get; set; }

        bool StoreConfidenceFeature { get; set; }

        void SetAIModel(Guid? modelId, string modelName, AIModelMetadata metadata, bool reconfigureSettings);
    }

}
