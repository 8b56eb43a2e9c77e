using System;

namespace Zenlelio.PA.App.UI.ViewModels.Shared.Injection
{
    /// <summary>
    /// Marks a class for the tray application's container: it is registered as the given service
    /// type with the given lifetime (see InjectionType). The application scans the assemblies for
    /// this attribute when it builds the container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class RegisterAsAttribute : Attribute
    {
        public RegisterAsAttribute(InjectionType injectionType, Type serviceType)
        {
            InjectionType = injectionType;
            ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
        }

        public InjectionType InjectionType { get; }

        public Type ServiceType { get; }
    }
}
