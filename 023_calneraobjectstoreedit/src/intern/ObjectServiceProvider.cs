/*
 * Lazily builds one static service provider on the first read of Instance and returns it from then
 * on. Both TraceEditSupport and NeuronEditSupport are registered as transient, so each resolution
 * creates a new instance.
 */
using calnera.objectstore.commands;
using calnera.objectstore.edit.trace;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace calnera.objectstore.edit.intern
{
    internal class ObjectServiceProvider
    {
        private static IServiceProvider m_instance;

        public static IServiceProvider Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = CreateInstance();
                }

                return m_instance;
            }
        }

        private static IServiceProvider CreateInstance()
        {
            var serviceBuilder = new ServiceCollection();

            serviceBuilder.AddTransient<TraceEditSupport, TraceEditSupport>();
            serviceBuilder.AddTransient<NeuronEditSupport, NeuronEditSupport>();

            return serviceBuilder.BuildServiceProvider();
        }
    }
}
