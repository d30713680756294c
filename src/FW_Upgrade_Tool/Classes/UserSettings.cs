/*
 * Holds user settings, fills them with defaults, saves them as XML and loads them back. The
 * constructor sets every property from the default values. XmlSerializer builds its object through
 * that constructor before it reads the elements, so any element missing from a file keeps its
 * default. ReadFromFile deserializes a file and then looks in the same file for an element named
 * after each public property. If any is missing, it writes the loaded object back, so the file
 * gains the missing elements with their default values.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace FW_Upgrade_Tool.Classes
{
    public class UserSettings
    {

        public string SV001 { get; set; }
        public string SV002 { get; set; }
        public string SV003 { get; set; }
        public string SV004 { get; set; }
        public bool? SV005 { get; set; }
        public string SV006 { get; set; }
        public string SV007 { get; set; }
        public bool? SV008 { get; set; }
        public string SV009 { get; set; }
        public string SV010 { get; set; }
        public int? SV011 { get; set; }


        // * USER SETTING DEFAULT VALUE *
        // # General settings #
        private const string DEFAULT_LANGUAGE = "en";
        // # SNMP settings #
        private const string DEFAULT_SNMP_VERSION = "v1v2c";
        private const string DEFAULT_SNMP_COMMUNITY_NAME = "public";
        // # SNMPv3 settings #
        // - general
        private const string DEFAULT_SNMPV3_USERNAME = "";
        // - authenticattion pass phrase
        private const bool DEFAULT_SNMPV3_AUTHENTICATION = true;
        private const string DEFAULT_SNMPV3_AUTHENTICATION_PASSWORD = "";
        /// <summary>
        /// Not const because the value comes from a resource lookup when the object is constructed,
        /// so it follows the culture in effect at that moment. As a private field it is not written
        /// by XmlSerializer, which handles only public members.
        /// </summary>
        private string DEFAULT_SNMPV3_HASH_ALGO = Cultures.Resources.MSG_S1102_P6_1;
        // - encrytion pass phrase
        private const bool DEFAULT_SNMPV3_ENCRYPTION = true;
        private const string DEFAULT_SNMPV3_ENCRYPTION_PASSWORD = "";
        private string DEFAULT_SNMPV3_ENCRYPTION_ALGO = Cultures.Resources.MSG_S1102_P9_1;
        // # HTTPS Settings #
        private const int DEFAULT_HTTPS_PORT = 443;

        public UserSettings()
        {
            SV001 = DEFAULT_LANGUAGE;
            SV002 = DEFAULT_SNMP_VERSION;
            SV003 = DEFAULT_SNMP_COMMUNITY_NAME;
            SV004 = DEFAULT_SNMPV3_USERNAME;
            SV005 = DEFAULT_SNMPV3_AUTHENTICATION;
            SV006 = DEFAULT_SNMPV3_AUTHENTICATION_PASSWORD;
            SV007 = DEFAULT_SNMPV3_HASH_ALGO;
            SV008 = DEFAULT_SNMPV3_ENCRYPTION;
            SV009 = DEFAULT_SNMPV3_ENCRYPTION_PASSWORD;
            SV010 = DEFAULT_SNMPV3_ENCRYPTION_ALGO;
            SV011 = DEFAULT_HTTPS_PORT;
        }

        /// <summary>
        /// StreamWriter replaces any existing file at this path, and the using block closes it even
        /// when serialization throws.
        /// </summary>
        public void SaveToFile(string filename)
        {
            // open file stream  
            using (var file = new StreamWriter(filename))
            {
                // initialize xml serializer
                var serializer = new XmlSerializer(typeof(UserSettings));

                // serialize object to file   
                serializer.Serialize(file, this);
            }
        }

        /// <summary>
        /// The result is a new object, and this instance is only used to get the property list in
        /// SettingsFileIsInvalid. A missing file, or XML that does not match this type, throws here
        /// before the completeness check runs.
        /// </summary>
        public UserSettings ReadFromFile(string filename)
        {
            UserSettings result;
            using (StreamReader textReader = new StreamReader(filename))
            {
                var serializer = new XmlSerializer(typeof(UserSettings));
                result = serializer.Deserialize(textReader) as UserSettings;
            }

            // check if file is valid and have all fields or not
            if (this.SettingsFileIsInvalid(filename))
            {
                // overwrites 
                result.SaveToFile(filename);
            }

            return result;
        }

        /// <summary>
        /// Returns true when at least one public property of this type has no element of that name
        /// anywhere in the document.
        /// </summary>
        private bool SettingsFileIsInvalid(string filename)
        {
            //load file to xml docs
            XmlDocument docList = new XmlDocument();
            docList.Load(filename);

            bool isInvalid = false;
            foreach (var item in this.GetType().GetProperties())
            {
                // The // prefix matches an element at any depth, so an element with the same name
                // nested anywhere in the document also counts as present.
                if (docList.SelectSingleNode("//" + item.Name) == null)
                {
                    isInvalid = true;
                }
            }

            return isInvalid;
        }
    }

}
