using System;

namespace Zenlelio.PA.App.UI.ViewModels.Properties
{
    /// <summary>
    /// List of flags for the <see cref="T:Zenlelio.PA.App.UI.ViewModels.Properties.ImplicitUseKindFlags" />
    /// <seealso cref="T:Zenlelio.PA.App.UI.ViewModels.Properties.ImplicitUseKindAttribute" /> class
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines Access, Assign and InstantiatedWithFixedConstructorSignature, so its
        /// value is 1 | 2 | 4 = 7. It does not include InstantiatedNoFixedConstructorSignature (8).
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,

        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 2,

        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters wont be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
