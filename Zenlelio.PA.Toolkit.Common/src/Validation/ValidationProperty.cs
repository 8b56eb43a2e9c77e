using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenlelio.PA.Toolkit.Common.Validation
{
    /// <summary>Marks a property whose errors a verifiable view model reports.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class ValidationPropertyAttribute : Attribute
    {
    }

    public static class ValidationHelper
    {
        /// <summary>The public instance properties of the object marked [ValidationProperty].</summary>
        public static IEnumerable<PropertyInfo> GetValidationProperties(object instance)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            return instance.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.IsDefined(typeof(ValidationPropertyAttribute), true));
        }
    }
}
