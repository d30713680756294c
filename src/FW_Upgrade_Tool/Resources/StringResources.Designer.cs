namespace FW_Upgrade_Tool.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class StringResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FW_Upgrade_Tool.Resources.StringResources", typeof(StringResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AccessError {
            get {
                return ResourceManager.GetString("AccessError", resourceCulture);
            }
        }
        
        public static string AuthenticationError {
            get {
                return ResourceManager.GetString("AuthenticationError", resourceCulture);
            }
        }
        
        public static string AutorizationOK {
            get {
                return ResourceManager.GetString("AutorizationOK", resourceCulture);
            }
        }
        
        public static string Category {
            get {
                return ResourceManager.GetString("Category", resourceCulture);
            }
        }
        
        public static string CompLogic {
            get {
                return ResourceManager.GetString("CompLogic", resourceCulture);
            }
        }
        
        public static string deviceStatusErrorConnectionFailed {
            get {
                return ResourceManager.GetString("deviceStatusErrorConnectionFailed", resourceCulture);
            }
        }
        
        public static string Failed {
            get {
                return ResourceManager.GetString("Failed", resourceCulture);
            }
        }
        
        public static string FileError {
            get {
                return ResourceManager.GetString("FileError", resourceCulture);
            }
        }
        
        public static string FormatError {
            get {
                return ResourceManager.GetString("FormatError", resourceCulture);
            }
        }
        
        public static string Model {
            get {
                return ResourceManager.GetString("Model", resourceCulture);
            }
        }
        
        public static string NewVersionIs {
            get {
                return ResourceManager.GetString("NewVersionIs", resourceCulture);
            }
        }
        
        public static string NoResponse {
            get {
                return ResourceManager.GetString("NoResponse", resourceCulture);
            }
        }
        
        public static string Reason {
            get {
                return ResourceManager.GetString("Reason", resourceCulture);
            }
        }
        
        public static string SendingCommandOK {
            get {
                return ResourceManager.GetString("SendingCommandOK", resourceCulture);
            }
        }
        
        public static string SendingFirmwareFileOK {
            get {
                return ResourceManager.GetString("SendingFirmwareFileOK", resourceCulture);
            }
        }
        
        public static string StatusError {
            get {
                return ResourceManager.GetString("StatusError", resourceCulture);
            }
        }
        
        public static string StatusOK {
            get {
                return ResourceManager.GetString("StatusOK", resourceCulture);
            }
        }
        
        public static string StoringFirmwareErrorOnDevice {
            get {
                return ResourceManager.GetString("StoringFirmwareErrorOnDevice", resourceCulture);
            }
        }
        
        public static string Succeeded {
            get {
                return ResourceManager.GetString("Succeeded", resourceCulture);
            }
        }
        
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        public static string Undefined {
            get {
                return ResourceManager.GetString("Undefined", resourceCulture);
            }
        }
        
        public static string UnknownErr {
            get {
                return ResourceManager.GetString("UnknownErr", resourceCulture);
            }
        }
        
        public static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
        
        public static string UpgradeFailed {
            get {
                return ResourceManager.GetString("UpgradeFailed", resourceCulture);
            }
        }
        
        public static string UpgradeStarted {
            get {
                return ResourceManager.GetString("UpgradeStarted", resourceCulture);
            }
        }
        
        public static string Upgrading___ {
            get {
                return ResourceManager.GetString("Upgrading___", resourceCulture);
            }
        }
        
        public static string VerifyingResults {
            get {
                return ResourceManager.GetString("VerifyingResults", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        public static string VersionCheckFailed {
            get {
                return ResourceManager.GetString("VersionCheckFailed", resourceCulture);
            }
        }
        
        public static string VersionError {
            get {
                return ResourceManager.GetString("VersionError", resourceCulture);
            }
        }
        
        public static string WriteError {
            get {
                return ResourceManager.GetString("WriteError", resourceCulture);
            }
        }
    }
}
