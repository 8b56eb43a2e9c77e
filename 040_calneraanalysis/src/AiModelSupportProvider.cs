/*
 * Keeps one shared AiModelSupport that is built the first time the AiModelSupport property is
 * read. The token provider factory passed to UseAccessTokenProvider must be registered before that
 * first read to be used.
 */
using calnera.analysis.utils;
using System;
using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
// using System.Runtime.Loader; (nothing of it is used; net48 has no such namespace)
using System.Collections.Concurrent;

namespace calnera.analysis;

public static class AiModelSupportProvider
{
    private static readonly Lazy<AiModelSupport> m_instance = new(CreateInstance);
    private static Func<IAiModelAccessTokenProvider?>? m_accessTokenProivider = null;

    /// <summary>
    /// Reading this does not build the instance.
    /// </summary>
    public static bool HasAiModelSupportInstance => m_instance.IsValueCreated;

    public static void UseAccessTokenProvider(Func<IAiModelAccessTokenProvider?>? accessTokenProvider)
    {
        m_accessTokenProivider = accessTokenProvider;
    }

    private static AiModelSupport CreateInstance()
    {
        var instance = new AiModelSupport(m_accessTokenProivider?.Invoke());
        // The factory is dropped after its single use, so registering a new one later leaves the
        // built instance unchanged.
        m_accessTokenProivider = null;
        return instance;
    }

    public static AiModelSupport AiModelSupport => m_instance.Value;
}
