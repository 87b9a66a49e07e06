namespace Melvorix.Hardware.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Unknown")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::Melvorix.Hardware.Terminals CurrentTerminal {
            get {
                return ((global::Melvorix.Hardware.Terminals)(this["CurrentTerminal"]));
            }
            set {
                this["CurrentTerminal"] = value;
            }
        }
    }
}
