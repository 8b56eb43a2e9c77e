namespace calnera.ipl;

/// <summary>Defines in which device type objects are created and computed. Please see the documentation of the
/// individual types for availability of different device types.</summary>
public enum DeviceType
{
    /// <summary>Automatically chooses the appropriate device type.</summary>
    Default = 0,

    /// <summary>Creates objects on CPUs using multi-threading and SIMD instructions.</summary>
    Ispc,

    /// <summary>Creates objects on GPUs supporting CUDA.</summary>
    Cuda,

    /// <summary>Creates objects on CPUs using one thread only.</summary>
    Reference,
}
