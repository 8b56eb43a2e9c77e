/*
 * Stand-in for the native ipl-capi library (CUDA/CPU image processing of calnera.ipl), which no
 * package serves. It reports no CUDA device and no usable compute device: every entry point that
 * would create or run something answers IPL_FAILED with a message, so calnera.ipl callers take
 * their paths for a missing device. Version and error-message queries answer plainly.
 */
#include <stdint.h>
#if defined(_WIN32)
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif
#define IPL_SUCCESS 0
#define IPL_FAILED 1
static const char *last_error = "ipl-capi stand-in: no compute device";

EXPORT int iplGetVersionNumber(void) { return 0; }

EXPORT const char *iplGetVersionString(void) { return "0.0.0 (stand-in)"; }

EXPORT const char *iplGetLastErrorMessage(void) { return last_error; }

EXPORT int iplGetCudaDeviceProperties(void *properties, uint32_t numProperties, uint32_t *numDevices)
{
    (void)properties; (void)numProperties;
    if (numDevices) *numDevices = 0;
    return IPL_SUCCESS;
}

EXPORT void iplRetain(void) { }

EXPORT int iplRelease(void) { return 0; }

EXPORT int iplGetRefCount(void) { return IPL_FAILED; }

EXPORT int iplDeviceCreate(void) { return IPL_FAILED; }

EXPORT int iplImageCreate(void) { return IPL_FAILED; }

EXPORT int iplBufferCreate(void) { return IPL_FAILED; }

EXPORT int iplDeviceGetAvailableMemory(void) { return IPL_FAILED; }

EXPORT int iplImageGetInfo(void) { return IPL_FAILED; }

EXPORT int iplImageMap(void) { return IPL_FAILED; }

EXPORT int iplImageUnmap(void) { return IPL_FAILED; }

EXPORT int iplImageSetChannelToZero(void) { return IPL_FAILED; }

EXPORT int iplImageRead(void) { return IPL_FAILED; }

EXPORT int iplBufferGetInfo(void) { return IPL_FAILED; }

EXPORT int iplBufferMap(void) { return IPL_FAILED; }

EXPORT int iplBufferUnmap(void) { return IPL_FAILED; }

EXPORT int iplBufferRead(void) { return IPL_FAILED; }

EXPORT int iplComputeVesselnessParameters(void) { return IPL_FAILED; }

EXPORT int iplLocalMaximas(void) { return IPL_FAILED; }

EXPORT int iplMorphology(void) { return IPL_FAILED; }

EXPORT int iplFindSeeds(void) { return IPL_FAILED; }

EXPORT int iplGatherSeeds(void) { return IPL_FAILED; }

EXPORT int iplFilterSeeds(void) { return IPL_FAILED; }

EXPORT int iplTraceListGetCount(void) { return IPL_FAILED; }

EXPORT int iplTraceListGetBufferSizes(void) { return IPL_FAILED; }

EXPORT int iplTraceListGetNodes(void) { return IPL_FAILED; }

EXPORT int iplTraceListGetEdges(void) { return IPL_FAILED; }

EXPORT int iplTraceListGetSomaIndex(void) { return IPL_FAILED; }

EXPORT int iplApp2(void) { return IPL_FAILED; }

EXPORT int iplApp2FindSomas(void) { return IPL_FAILED; }

EXPORT int iplAdvantra(void) { return IPL_FAILED; }

EXPORT int iplVoxelScoopingCaat(void) { return IPL_FAILED; }

EXPORT int iplVoxelScooping(void) { return IPL_FAILED; }

EXPORT int iplCreateAdvantraTraceBuilder(void) { return IPL_FAILED; }

EXPORT int iplAdvantraTraceBuilderAdd(void) { return IPL_FAILED; }

EXPORT int iplAdvantraTraceBuilderResolve(void) { return IPL_FAILED; }

EXPORT int iplCreateApp2TraceBuilder(void) { return IPL_FAILED; }

EXPORT int iplApp2TraceBuilderAdd(void) { return IPL_FAILED; }

EXPORT int iplApp2TraceBuilderResolve(void) { return IPL_FAILED; }

EXPORT int iplTraceBuilderSetSomaProvider(void) { return IPL_FAILED; }

EXPORT int iplTraceBuilderEnableDebugExport(void) { return IPL_FAILED; }

EXPORT int iplSpotFinder(void) { return IPL_FAILED; }

EXPORT int iplCreatePathFinder(void) { return IPL_FAILED; }

EXPORT int iplSetPathFinderImage(void) { return IPL_FAILED; }

EXPORT int iplSetPathFinderSource(void) { return IPL_FAILED; }

EXPORT int iplPathFinderFind(void) { return IPL_FAILED; }

EXPORT int iplComputeCellposeMasks(void) { return IPL_FAILED; }

EXPORT int iplNormalizeChannel(void) { return IPL_FAILED; }

EXPORT int iplCreateSpineFinder(void) { return IPL_FAILED; }

EXPORT int iplSpineFinderTrace(void) { return IPL_FAILED; }

EXPORT int iplSpineFinderCalculateSpineHeads(void) { return IPL_FAILED; }

EXPORT int iplSpineFinderGetSpineHeads(void) { return IPL_FAILED; }

EXPORT int iplSpineFinderSegmentSpines(void) { return IPL_FAILED; }

EXPORT int iplSpineListGetCount(void) { return IPL_FAILED; }

EXPORT int iplSpineListGetSpineInfo(void) { return IPL_FAILED; }

EXPORT int iplSpineListGetSpinePoints(void) { return IPL_FAILED; }

EXPORT int iplMLComputeMaximumResponse(void) { return IPL_FAILED; }

EXPORT int iplMLThresholdProbability(void) { return IPL_FAILED; }

EXPORT int iplMLComputeUncertainties(void) { return IPL_FAILED; }

EXPORT int iplUpscaleCellposeMasks(void) { return IPL_FAILED; }
EXPORT int iplBufferWrite(void) { return IPL_FAILED; }
EXPORT int iplConvolution(void) { return IPL_FAILED; }
EXPORT int iplImageResize(void) { return IPL_FAILED; }
EXPORT int iplImageWrite(void) { return IPL_FAILED; }
