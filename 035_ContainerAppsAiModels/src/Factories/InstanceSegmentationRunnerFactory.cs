/*
 * Builds the three instance-segmentation runner versions for a container. Each method gives its
 * runner a delegate that creates a REST client of the matching API interface for that container,
 * using the given HTTP timeout. The V110 and V120 runners wrap that delegate in Lazy, so their
 * client is only created when an execution first uses it.
 */
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100;
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V110;
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V120;
using ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V100;
using ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V110;
using ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V120;
using ContainerApps.Containers;
using ContainerApps.Factories.Containers;
using System;

namespace ContainerApps.AiModels.Factories
{
    public static class InstanceSegmentationRunnerFactory
    {
        /// <summary>
        /// Returns the base runner, which talks to the service through IInstanceSegmentationApi.
        /// </summary>
        public static IInstanceSegmentationRunner CreateRunner(IContainer container, int serviceAvailabilityTimeoutMs, TimeSpan? httpTimeout = default)
        {
            return new InstanceSegmentationRunner(container, () => RestClientFactory<IInstanceSegmentationApi>.Create(container, httpTimeout), serviceAvailabilityTimeoutMs);
        }

        public static IInstanceSegmentationRunnerV110 CreateRunnerV110(IContainer container, int serviceAvailabilityTimeoutMs, TimeSpan? httpTimeout = default)
        {
            return new InstanceSegmentationRunnerV110(container, () => RestClientFactory<IInstanceSegmentationApiV110>.Create(container, httpTimeout), serviceAvailabilityTimeoutMs);
        }

        public static IInstanceSegmentationRunnerV120 CreateRunnerV120(IContainer container, int serviceAvailabilityTimeoutMs, TimeSpan? httpTimeout = default)
        {
            return new InstanceSegmentationRunnerV120(container, () => RestClientFactory<IInstanceSegmentationApiV120>.Create(container, httpTimeout), serviceAvailabilityTimeoutMs);
        }
    }
}
