namespace Zenlelio.PA.App.UI.Resources {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator" +
        "", "16.6.0.0")]
    internal sealed partial class UserChoices : global::System.Configuration.ApplicationSettingsBase {
        
        private static UserChoices defaultInstance = ((UserChoices)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new UserChoices())));
        
        public static UserChoices Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SkipCustomerInformationCompletion {
            get {
                return ((bool)(this["SkipCustomerInformationCompletion"]));
            }
            set {
                this["SkipCustomerInformationCompletion"] = value;
            }
        }
    }
}
