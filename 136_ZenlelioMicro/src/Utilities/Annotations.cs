using System;

namespace Zenlelio.Micro.Unmanaged
{
    /// <summary>
    /// Marks a field that may hold null (a code annotation; it has no effect at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NullableAttribute : Attribute
    {
    }
}
