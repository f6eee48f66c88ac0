namespace Power_BI_Helper_Application.Properties {
    /// <summary>
    /// The user settings of the program (Settings.settings); values are saved per user.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowStartup {
            get {
                return ((bool)(this["ShowStartup"]));
            }
            set {
                this["ShowStartup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowRecordLog {
            get {
                return ((bool)(this["AllowRecordLog"]));
            }
            set {
                this["AllowRecordLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ApplicationID {
            get {
                return ((string)(this["ApplicationID"]));
            }
            set {
                this["ApplicationID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/tmp/PowerBIHelper/csv")]
        public string ExportcsvPath {
            get {
                return ((string)(this["ExportcsvPath"]));
            }
            set {
                this["ExportcsvPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/tmp/PowerBIHelper/html")]
        public string ExporthtmlPath {
            get {
                return ((string)(this["ExporthtmlPath"]));
            }
            set {
                this["ExporthtmlPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/tmp/PowerBIHelper/m")]
        public string ExportMScriptPath {
            get {
                return ((string)(this["ExportMScriptPath"]));
            }
            set {
                this["ExportMScriptPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/tmp/PowerBIHelper/service")]
        public string ExportServiceReportPath {
            get {
                return ((string)(this["ExportServiceReportPath"]));
            }
            set {
                this["ExportServiceReportPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/tmp/PowerBIHelper/backup")]
        public string ExportBackupPath {
            get {
                return ((string)(this["ExportBackupPath"]));
            }
            set {
                this["ExportBackupPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BackupChecked {
            get {
                return ((bool)(this["BackupChecked"]));
            }
            set {
                this["BackupChecked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayBackupMessage {
            get {
                return ((bool)(this["DisplayBackupMessage"]));
            }
            set {
                this["DisplayBackupMessage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/tmp/PowerBIHelper/audit/")]
        public string ExportAuditPath {
            get {
                return ((string)(this["ExportAuditPath"]));
            }
            set {
                this["ExportAuditPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ZipAuditCheck {
            get {
                return ((bool)(this["ZipAuditCheck"]));
            }
            set {
                this["ZipAuditCheck"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.powerbi.com/")]
        public string ApiUri {
            get {
                return ((string)(this["ApiUri"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://daxformatter.azurewebsites.net/api/daxformatter/DaxTextFormat")]
        public string DaxFormatterUrl {
            get {
                return ((string)(this["DaxFormatterUrl"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("smtp.office365.com")]
        public string SmtpHost {
            get {
                return ((string)(this["SmtpHost"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("587")]
        public int SmtpPort {
            get {
                return ((int)(this["SmtpPort"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://pelnelio.example/power-bi-helper/update/")]
        public string UpdateAddress {
            get {
                return ((string)(this["UpdateAddress"]));
            }
        }
    }
}
