/*
 * Forwards thresholds, memory state and swap locations to a standard memory manager service, but
 * reports false for every memory-mapped file question, so allocations handled through it stay in
 * RAM.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Interfaces;

namespace calnera.ImageAbstraction.Czi;

/// <summary>
/// A memory manager service that always uses RAM and never a memory mapped file.
/// </summary>
public class RamOnlyMemoryManagerService : IMemoryManagerService
{
    /// <summary>
    /// Inner service that every forwarded member reads from.
    /// </summary>
    private readonly MemoryManagerService m_service = new();

    /// <inheritdoc />
    public long CriticalMemoryLowThreshold => m_service.CriticalMemoryLowThreshold;

    /// <inheritdoc />
    public bool IsCriticalMemoryLow => m_service.IsCriticalMemoryLow;

    /// <inheritdoc />
    public bool IsMemoryLow => m_service.IsMemoryLow;

    /// <inheritdoc />
    public bool IsMemoryLowForSwapping => m_service.IsMemoryLowForSwapping;

    /// <inheritdoc />
    public long MemoryLowForSwappingThreshold => m_service.MemoryLowForSwappingThreshold;

    /// <inheritdoc />
    public long MemoryLowThreshold => m_service.MemoryLowThreshold;

    /// <inheritdoc />
    public long MemoryMappedFileCreationThreshold => m_service.MemoryMappedFileCreationThreshold;

    /// <inheritdoc />
    public bool UseMemoryMappedFilesOnly
    {
        get => false;
        // Assignments are ignored so the flag always reads false.
        set { }
    }

    /// <inheritdoc />
    public long GetProcessingMemorySize()
    {
        return m_service.GetProcessingMemorySize();
    }

    /// <inheritdoc />
    public string GetSwapFileName(string prefix, string extension)
    {
        return m_service.GetSwapFileName(prefix, extension);
    }

    /// <inheritdoc />
    public string GetSwapFolder()
    {
        return m_service.GetSwapFolder();
    }

    /// <inheritdoc />
    public string GetSwapFolder(int counter)
    {
        return m_service.GetSwapFolder();
    }

    /// <inheritdoc />
    public bool ShouldUseMemoryMappedFile(long capacity)
    {
        // Returns false for any capacity, so no request is sent to a memory-mapped file.
        return false;
    }
}
