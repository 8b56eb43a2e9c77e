/*
 * Declares a message-only exception and a holder for a device's id and name, which only this
 * assembly can set.
 */
using System;

namespace calnera.ipl;

public class CudaException : Exception
{
    public CudaException(string message) : base(message)
    {
    }
}

public class CudaDeviceProperties
{
    
    public int Id { get; internal set; }
    
    public string Name { get; internal set; }
}
