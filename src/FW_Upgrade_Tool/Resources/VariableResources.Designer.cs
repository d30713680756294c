namespace FW_Upgrade_Tool.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class VariableResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal VariableResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FW_Upgrade_Tool.Resources.VariableResources", typeof(VariableResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string SECRET_KEY {
            get {
                return ResourceManager.GetString("SECRET_KEY", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_FUNC {
            get {
                return ResourceManager.GetString("SNMP_OID_FUNC", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_FW_VERSIONS {
            get {
                return ResourceManager.GetString("SNMP_OID_FW_VERSIONS", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_HOSTNAME {
            get {
                return ResourceManager.GetString("SNMP_OID_HOSTNAME", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_LOCATION {
            get {
                return ResourceManager.GetString("SNMP_OID_LOCATION", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_MEMORY_DEVICES {
            get {
                return ResourceManager.GetString("SNMP_OID_MEMORY_DEVICES", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_PNP_ID {
            get {
                return ResourceManager.GetString("SNMP_OID_PNP_ID", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_PRODUCT_NAME {
            get {
                return ResourceManager.GetString("SNMP_OID_PRODUCT_NAME", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_PROTOCOL {
            get {
                return ResourceManager.GetString("SNMP_OID_PROTOCOL", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_SERIAL_NUMBER {
            get {
                return ResourceManager.GetString("SNMP_OID_SERIAL_NUMBER", resourceCulture);
            }
        }
        
        internal static string SNMP_OID_SYSUPTIME {
            get {
                return ResourceManager.GetString("SNMP_OID_SYSUPTIME", resourceCulture);
            }
        }
    }
}
