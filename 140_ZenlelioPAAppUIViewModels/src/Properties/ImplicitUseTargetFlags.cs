using System;

namespace Zenlelio.PA.App.UI.ViewModels.Properties
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marked
    /// with <see cref="T:Zenlelio.PA.App.UI.ViewModels.Properties.MeansImplicitUseAttribute" /> or <see cref="T:Zenlelio.PA.App.UI.ViewModels.Properties.UsedImplicitlyAttribute" />.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself, which is 1. WithMembers is 1 | 2 = 3.
        /// </summary>
        Default = Itself,

        /// <summary>Members of entity marked with attribute are considered used</summary>
        Members = 2,

        /// <summary>Entity marked with attribute and all its members considered used</summary>
        WithMembers = Itself | Members,

        /// <summary>Entity marked with attribute is considered used</summary>
        Itself = 1
    }
}
