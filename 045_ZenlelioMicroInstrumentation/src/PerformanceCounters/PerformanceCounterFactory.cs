/*
 * Builds counter objects from classes marked with PerformanceCounterAttribute. CreateInstance
 * first checks the class. It then looks up or creates a cached description for the class's
 * attribute, and asks the injected delegate for the underlying counter in the matching category,
 * using an instance name from that description. It checks the counter type and passes the result
 * to the class's constructor. The first failure from the delegate or the type check logs an error
 * and switches the factory off for good, after which every class receives an
 * InternalNullPerformanceCounter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Defines a factory to create performance counters.
    /// </summary>
    public class PerformanceCounterFactory : IPerformanceCounterFactory
    {
        /// <summary>
        /// Maps each category kind to the operating-system category it lives in. There is no entry
        /// for UnknownCategory. The setup factory hands this same map to registration, so creating
        /// and registering counters use the same category names.
        /// </summary>
        internal static readonly IReadOnlyDictionary<PerformanceCounterCategories, CategoryInformation> AvailableCategories = new Dictionary<PerformanceCounterCategories, CategoryInformation>
        {
            {
                PerformanceCounterCategories.MultiInstanceCategory,
                new CategoryInformation("ZEN Applications", "ZEN Application-specific Performance Counters", PerformanceCounterCategoryType.MultiInstance)
            },
            {
                PerformanceCounterCategories.SingleInstanceCategory,
                new CategoryInformation("ZEN", "ZEN Global Performance Counters", PerformanceCounterCategoryType.SingleInstance)
            }
        };

        private readonly ILogger logger;
        /// <summary>
        /// Receives category name, counter name and instance name and returns the counter to wrap.
        /// An InvalidOperationException from it switches the factory off, while other exceptions
        /// reach the caller of CreateInstance.
        /// </summary>
        private readonly Func<(string categoryName, string counterName, string instanceName), IPerformanceCounterNet> createPerformanceCounter;
        /// <summary>
        /// Keyed by attribute value, not by class, so two classes with equal attributes share one
        /// description, and with it one instance-number sequence in the multi-instance category.
        /// </summary>
        private readonly IDictionary<PerformanceCounterAttribute, PerformanceCounterInfoBase> performanceCounterInfos = new Dictionary<PerformanceCounterAttribute, PerformanceCounterInfoBase>();
        private readonly object lockObject = new object();
        /// <summary>
        /// Starts true and is only ever set to false, in LogErrorAndDeactivateOperation; nothing
        /// sets it back for the lifetime of the factory.
        /// </summary>
        private bool zenPerformanceCountersOperational = true;

        /// <param name="logger">Used for internal purposes.</param>
        /// <param name="createPerformanceCounter">Delegate for internal performance counter creation that must be used for each counter creation.</param>
        /// <exception cref="ArgumentNullException">One of the given objects is null.</exception>
        public PerformanceCounterFactory(ILogger logger, Func<(string categoryName, string counterName, string instanceName), IPerformanceCounterNet> createPerformanceCounter)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.createPerformanceCounter = createPerformanceCounter ?? throw new ArgumentNullException(nameof(createPerformanceCounter));
        }

        /// <summary>URPR Compatibility: Always enabled.</summary>
        public bool IsEnabled => true;

        /// <summary>
        /// Returns a value indicating whether all references that were given upon construction are valid.
        /// </summary>
        protected bool IsOperational => zenPerformanceCountersOperational;

        /// <summary>
        /// Creates an performance counter instance from the given class type.
        /// </summary>
        /// <param name="type">PerformanceCounterAttribute must be set.</param>
        /// <returns>PerformanceCounterBase instance for the given type.</returns>
        public IPerformanceCounter CreateInstance(Type type)
        {
            var attribute = GetPerformanceCounterAttributeFromTypeOrThrow(type);

            var counter = CreateCommonPerformanceCounter(GetOrCreatePerformanceCounterInfo(attribute));

            // Passes the wrapped counter, or the fallback counter, as the single constructor
            // argument; assignability was checked above, so the as cast keeps the created object.
            return Activator.CreateInstance(type, counter) as IPerformanceCounter;
        }

        /// <summary>
        /// Creates an performance counter instance of the given type.
        /// </summary>
        /// <returns>PerformanceCounterBase instance for the given type.</returns>
        public IPerformanceCounter CreateInstance<T>()
            where T : class, IPerformanceCounter
        {
            return CreateInstance(typeof(T));
        }

        /// <summary>
        /// Determines whether a performance counter can be created from the given type.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>Returns true if the counter can be created from the given type; otherwise false.</returns>
        public bool CanCreate(Type type)
        {
            // Unlike CreateInstance, a null type gives false instead of an exception, and the same
            // three checks run without throwing.
            if (type == null)
            {
                return false;
            }

            var canCreateFromType = TryGetPerformanceCounterAttributeFromType(type, out _);
            var canCreatePerformanceCounterBase = HasCorrectBaseClass(type);
            var canCreateWithInterface = HasCorrectConstructor(type);

            return canCreateFromType && canCreatePerformanceCounterBase && canCreateWithInterface;
        }

        private static PerformanceCounterAttribute GetPerformanceCounterAttributeFromTypeOrThrow(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (!TryGetPerformanceCounterAttributeFromType(type, out var attribute))
            {
                throw new ArgumentException($"The requested performance counter {type.FullName} does not have the attribute {typeof(PerformanceCounterAttribute)}.");
            }

            if (!HasCorrectBaseClass(type))
            {
                throw new ArgumentException($"The requested performance counter {type.FullName} does not inherit from {typeof(IPerformanceCounter)}.");
            }

            if (!HasCorrectConstructor(type))
            {
                throw new ArgumentException($"The requested performance counter {type.FullName} does not have a constructor," +
                                            $" that accepts a parameter of type {typeof(IPerformanceCounterNet)}.");
            }

            return attribute;
        }

        private static bool HasCorrectConstructor(Type type)
        {
            // Accepts any public constructor with at least one parameter declared exactly as
            // IPerformanceCounterNet; other parameters are not inspected, and a parameter of an
            // implementing class type does not count.
            return type.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType == typeof(IPerformanceCounterNet)));
        }

        private static bool HasCorrectBaseClass(Type type)
        {
            return typeof(IPerformanceCounter).IsAssignableFrom(type);
        }

        private static bool TryGetPerformanceCounterAttributeFromType(Type type, out PerformanceCounterAttribute attribute)
        {
            // Inherited attributes are ignored, so a subclass of a decorated counter class must
            // carry its own PerformanceCounterAttribute.
            var attributes = type.GetCustomAttributes(false);
            if (attributes.FirstOrDefault(a => a is PerformanceCounterAttribute) is PerformanceCounterAttribute performanceCounterAttribute)
            {
                attribute = performanceCounterAttribute;
                return true;
            }

            attribute = null;
            return false;
        }

        /// <summary>
        /// Picks the description subclass from the attribute's category. Multi-instance counters
        /// get numbered per-application instance names and single-instance counters an empty one.
        /// UnknownCategory or any other value throws.
        /// </summary>
        private static PerformanceCounterInfoBase CreatePerformanceCounterInfo(PerformanceCounterAttribute attribute)
        {
            switch (attribute.Category)
            {
                case PerformanceCounterCategories.MultiInstanceCategory:
                    return new MultiInstancePerformanceCounterInfo(GetCurrentApplicationName(), attribute.Name, attribute.Description, attribute.CounterType);
                case PerformanceCounterCategories.SingleInstanceCategory:
                    return new SingleInstancePerformanceCounterInfo(attribute.Name, attribute.Description, attribute.CounterType);
                default:
                    throw new ArgumentException("Invalid Category", nameof(attribute));
            }
        }

        private static string GetCurrentApplicationName()
        {
            // Strips the extension from the app domain's friendly name, so a friendly name of
            // Worker.exe gives Worker as the prefix for instance names.
            return Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
        }

        private PerformanceCounterInfoBase GetOrCreatePerformanceCounterInfo(PerformanceCounterAttribute attribute)
        {
            var performanceCounterInfoBase = default(PerformanceCounterInfoBase);
            lock (lockObject)
            {
                // Lookup and insert share one lock, so concurrent first requests for the same
                // attribute end up with the same description and never add the key twice.
                if (!performanceCounterInfos.TryGetValue(attribute, out performanceCounterInfoBase!))
                {
                    performanceCounterInfoBase = CreatePerformanceCounterInfo(attribute);
                    performanceCounterInfos.Add(attribute, performanceCounterInfoBase);
                }
            }

            return performanceCounterInfoBase;
        }

        private IPerformanceCounterNet CreateCommonPerformanceCounter(PerformanceCounterInfoBase performanceCounterInfo)
        {
            // Cannot miss for descriptions built here, since CreatePerformanceCounterInfo only
            // makes multi-instance and single-instance ones, and both are keys in
            // AvailableCategories.
            var ci = AvailableCategories[performanceCounterInfo.Category];
            // CreateInstanceName runs even when the factory is already switched off, so a
            // multi-instance number is used up either way.
            var performanceCounter = InternalCreatePerformanceCounter(ci.CategoryName, performanceCounterInfo.CounterName, performanceCounterInfo.CreateInstanceName());

            // A null from the delegate or from a switched-off factory, and a failed type check,
            // all fall back to a new InternalNullPerformanceCounter, so this method never returns
            // null.
            if ((performanceCounter == null) || !CheckPerformanceCounter(performanceCounter, performanceCounterInfo))
            {
                return new InternalNullPerformanceCounter();
            }

            return performanceCounter;
        }

        private IPerformanceCounterNet InternalCreatePerformanceCounter(string categoryName, string counterName, string instanceName)
        {
            // Once switched off, the delegate is no longer called and null is returned at once.
            if (zenPerformanceCountersOperational)
            {
                try
                {
                    return createPerformanceCounter.Invoke((categoryName, counterName, instanceName));
                }
                catch (InvalidOperationException ex)
                {
                    LogErrorAndDeactivateOperation(counterName, "Internal message: " + ex.Message);
                }
            }

            return null;
        }

        private bool CheckPerformanceCounter(IPerformanceCounterNet performanceCounter, PerformanceCounterInfoBase performanceCounterInfoBase)
        {
            try
            {
                // Any exception while reading CounterType is handled like a type mismatch: it is
                // logged, the factory is switched off and false is returned.
                if (performanceCounter.CounterType != performanceCounterInfoBase.CounterType)
                {
                    throw new InvalidOperationException("The requested Performance Counter is of wrong type.");
                }
            }
            catch (Exception ex)
            {
                LogErrorAndDeactivateOperation(performanceCounterInfoBase.CounterName, "Internal message: " + ex.Message);

                return false;
            }

            return true;
        }

        private void LogErrorAndDeactivateOperation(string performanceCounterName, string? additionalErrorMessage = null)
        {
            var errorMessage = "The requested Performance Counter " + performanceCounterName + " is not valid, most likely the registration information is incorrect and you should reinstall the Performance Counters. The creation of further counters will be aborted.";
            logger.Error(errorMessage + " " + additionalErrorMessage);
            // Turns off every later creation in this factory, not only the counter named in the
            // message.
            zenPerformanceCountersOperational = false;
        }
    }
}
