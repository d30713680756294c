/*
 * Models one firmware file: its raw bytes, parsed version and category text, attributes taken from
 * a model entry, and per-target upgrade results. Parse and ParseDetails decode the bytes as ASCII
 * and search them for keywords supplied by ModelHandler.Instance. ParseDetails joins every matched
 * version and category into colon-separated lists, and uses an earlier Firmware to decide whether
 * the base package keyword is skipped. FillFirmware copies the model list, type, category,
 * comparison logic and optional reset fields from a FirmwareItem. Status starts as
 * FileDoesNotExist, so IsValid stays false until code in this assembly sets it to Ok.
 */
using Fenvevo.Device.Controllers.FirmwareController.ModelHandling;
using Fenvevo.Core.Adaptors.Snmp;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator;
using FW_Upgrade_Tool.Classes;
using Fenvevo.Core.Adaptors.Soap;
using FW_Upgrade_Tool.Cultures;
using Fenvevo.Device.Controllers.FirmwareController.Upgraders;
using FW_Upgrade_Tool.Resources;
using System.Linq;

namespace Fenvevo.Device.Controllers.FirmwareController
{
    public class Firmware
    {
        private string model;
        private string version;

        private string type;
        private string category;
        private string compLogic;
        private string resetVersion;
        private string optional;

        private FirmwareStatus status = FirmwareStatus.FileDoesNotExist;

        private FileInfo firmwareFileInfo;
        private FileInfo firmwareBinaryFileInfo;
        /// <summary>
        /// Keyed by FirmwareResultKey, whose equality compares address, type and index. The Results
        /// property hands out this same dictionary, so callers can add or read entries directly.
        /// </summary>
        private readonly Dictionary<FirmwareResultKey, UpgradeResult> results = new Dictionary<FirmwareResultKey,UpgradeResult>();

        private byte[] rawData;

        private static ILog log = LogManager.GetLogger("fenvevo.log." + typeof(Firmware));

        /// <summary>
        /// Expects 3 alphanumerics, an underscore and 4 alphanumerics, then two groups of 3
        /// alphanumerics. Each group follows an unescaped dot, which matches any single character,
        /// and ^ and $ require the whole string to match.
        /// </summary>
        private static readonly Regex patternVersion = new Regex(@"^[A-Za-z0-9]{3,3}_[A-Za-z0-9]{4,4}.[A-Za-z0-9]{3,3}.[A-Za-z0-9]{3,3}$");

        public static readonly string FIRMWARE_TYPE_WSDL = "WSDL";
        public static readonly string FIRMWARE_TYPE_PRESCRIBE = "Prescribe";

        public static readonly string FIRMWARE_FUNC_MFP = "MFP";
        public static readonly string FIRMWARE_FUNC_PRINTER = "Printer";

        public static readonly string FIRMWARE_PRTCL_HTTPS = "HTTPS";
        public static readonly string FIRMWARE_PRTCL_HTTP = "HTTP";

        /// <summary>
        /// The List constructor copies the array, so OTHER_FIRMWARES is a separate list that
        /// callers can modify.
        /// </summary>
        private static readonly string[] otherFirmwaresArray = { "Other" };
        public static readonly List<string> OTHER_FIRMWARES
            = new List<string>( otherFirmwaresArray );

        // Parse file data with firmware target specific keywords
        public static Firmware Parse( byte[] data, FileInfo firmwareSource )
        {
            // Null data returns null. Data longer than 102400 bytes also returns null, but only
            // after the model handler instance has been fetched.
            if( data == null ) return null;
            Firmware info = new Firmware();
            info.rawData = data;
            
            // Instantiate and initialize models
            ModelHandler models = ModelHandler.Instance;

            if( data.Length > 102400 ) return null;
            
            // ASCIIEncoding turns every byte above 0x7F into '?', so the keyword searches only
            // work on plain ASCII text.
            string text = new ASCIIEncoding().GetString( data, 0, data.Length );

            // RemoveEmptyEntries drops blank lines, and the loop drops lines starting with '#'. A
            // '\r' before each '\n' stays at the end of its line.
            string[] lines = text.Split( new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries );
            text = "";
            foreach( string line in lines )
            {
                if( !line.StartsWith("#") )
                {
                    text = text + line + "\n";
                }
            }
            Firmware firmware = new Firmware();

            if ((text.Contains("VER_FAX") != false) || (text.Contains("VER_NFAX") != false))
            {
                string FAXKey = null;
                string NFAXKey = null;
                if (text.Contains("VER_FAX"))
                {
                    // The key is the first 6 characters after the keyword once leading whitespace
                    // is trimmed; for example, 'VER_FAX  2ABC12 x' gives '2ABC12'. If fewer than 6
                    // characters remain, Substring throws ArgumentOutOfRangeException.
                    FAXKey = (text.Substring(text.IndexOf("VER_FAX") + "VER_FAX".Length)).Trim().Substring(0, 6);
                }
                if (text.Contains("VER_NFAX"))
                {
                    NFAXKey = (text.Substring(text.IndexOf("VER_NFAX") + "VER_NFAX".Length)).Trim().Substring(0, 6);
                }
                FirmwareItem fwFAXItem = models.GetFirmwareByKey(FAXKey);
                FirmwareItem fwNFAXItem = models.GetFirmwareByKey(NFAXKey);
                if (fwFAXItem == null) { }
                // Both branches return info, which carries only the raw data.
                return info;
            }
            else { return info; }
        }

        /// <summary>
        /// Reads firmwareInfo.category, so firmwareInfo and its category must be non-null. Unlike
        /// Parse, this method puts no limit on the data size.
        /// </summary>
        public static Firmware ParseDetails(byte[] data, FileInfo firmwareSource, Firmware firmwareInfo)
        {
            if (data == null) return null;
            Firmware info = new Firmware();
            info.rawData = data;

            bool is_system = false;

            // Instantiate and initialize models
            ModelHandler models = ModelHandler.Instance;

            string text = new ASCIIEncoding().GetString( data, 0, data.Length );

            info.version = "";
            info.category="";

            List<string> firmwareInfoSubModelVersion = new List<string>();
            // Contains is a substring test, so 'Fax:System' matches, and so does 'System Setting
            // App'.
            if (firmwareInfo.category.Contains(FirmwareType.System))
            {
                is_system = true;
            }else{ is_system = false; }

            foreach (string keyword in models.Keywords)
            {
                // Firmware Base Package (VER_CPKG) could not attach for System or Sub  because the version both are the same
                if (is_system && keyword == "VER_CPKG") continue;
                
                // Only the first occurrence of each keyword counts.
                int index = text.IndexOf(keyword);
                if (index >= 0)
                {
                    string afterKeyword = text.Substring(index + keyword.Length).Trim();
                    // Takes 16 characters after the keyword and its leading whitespace, then trims
                    // them. If fewer than 16 characters remain, Substring throws
                    // ArgumentOutOfRangeException.
                    string versionText = afterKeyword.Substring(0, 16).Trim();

                    string category = models.GetCategoryByKeyword(keyword);

                    // add info
                    info.version = (info.version.Length > 0 ? info.version + ":" : "") + versionText;
                    // Version and category grow in step, so the nth colon-separated part of each
                    // belongs to the same keyword. For example, matches for K1 and then K2 give
                    // version 'v1:v2' and category 'c1:c2'. With no match, both stay empty.
                    info.category = (info.category.Length > 0 ? info.category + ":" : "") + category;
                }
            }
            // Model, type and comparison logic stay null here, and status stays FileDoesNotExist.
            return info;
        }

        private static void FillFirmware(Firmware firmware, FirmwareItem fwItem)
        {
            // A null item leaves the firmware unchanged.
            if (fwItem == null)
            {
                return;
            }

            firmware.model = string.Empty;
            foreach (string fwModel in fwItem.Models)
            {
                // Joins the models with ', '; for example, models A and B give 'A, B'.
                firmware.model += (firmware.model.Length > 0 ? ", " : "") + fwModel;
            }

            firmware.type = fwItem.Type;
            firmware.category = fwItem.Category;
            firmware.compLogic = fwItem.CompLogic;

            // An existing value is kept only when the item's value is null or empty. For example,
            // current '1.0' with item '' keeps '1.0', while a current null takes the item's value
            // even when it is empty.
            if (firmware.ResetVersion == null || (!string.IsNullOrEmpty(fwItem.ResetVersion)))
            {
                firmware.ResetVersion = fwItem.ResetVersion;
            }
            if (firmware.Optional == null || (!string.IsNullOrEmpty(fwItem.Optional)))
            {
                firmware.Optional = fwItem.Optional;
            }
        }

        public override string ToString()
        {
            // Each null field shows StringResources.Undefined, and the fields are joined with ';
            // '.
            return string.Empty
                + StringResources.Model + (model ?? StringResources.Undefined) + "; "
                + StringResources.Version + (version ?? StringResources.Undefined) + "; "
                + StringResources.Type + (type ?? StringResources.Undefined) + "; "
                + StringResources.Category + (category ?? StringResources.Undefined) + "; "
                + StringResources.CompLogic + (compLogic ?? StringResources.Undefined);
        }

        /// <summary>
        /// Read-only from outside, and only FillFirmware sets it.
        /// </summary>
        public string Model
        {
            get { return model; }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public string Func { get; set; }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Protocol { get; set; }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public string CompLogic
        {
            get { return compLogic; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Fenvevo.Device.Controllers.FirmwareController.Firmware"/> is valid, that is its STATUS is OK.
        /// </summary>
        /// <value>
        /// <c>true</c> if is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid
        {
            get { return status == FirmwareStatus.Ok; }
        }

        public FirmwareStatus Status
        {
            get { return status; }
            // The setter is internal, so only code in this assembly can change the status, and
            // with it IsValid.
            internal set { status = value; }
        }

        public byte[] RawData
        {
            get { return rawData; }
        }

        public FileInfo FirmwareFileInfo
        {
            get { return firmwareFileInfo; }
            internal set { firmwareFileInfo = value; }
        }

        public FileInfo FirmwareBinaryFileInfo
        {
            get { return firmwareBinaryFileInfo; }
            internal set { firmwareBinaryFileInfo = value; }
        }

        public Dictionary<FirmwareResultKey, UpgradeResult> Results
        {
            get { return results; }
        }

        public string ResetVersion
        {
            get { return resetVersion; }
            set { resetVersion = value; }
        }

        public string Optional
        {
            get { return optional; }
            set { optional = value; }
        }

	    /// <summary>
	    /// Reads header fields from a byte array with BitConverter, which follows the byte order of
	    /// the machine it runs on.
	    /// </summary>
	    private class DataInformationHeader
        {
            public const uint CONTROLLER_ID = 0x434F4646U;
            public const uint ENGINE_ID     = 0x454F4646U;
            public const uint OPT_LANG_ID   = 0x4F4F4646U;

            private uint magicNumber;
            private uint size;
            private List<string> version;
            private uint checkSum;

            public DataInformationHeader()
            {
            }

            public DataInformationHeader(byte[] source, int position)
            {
                magicNumber = BitConverter.ToUInt32(source, position);
                size        = BitConverter.ToUInt32(source, position+4);
                // The checksum is read 29 bytes past position (4+4+4+17). This constructor leaves
                // the version list null. The source needs at least position+33 bytes, or
                // BitConverter throws.
                checkSum    = BitConverter.ToUInt32(source, position+4+4+4+17);
            }
        
            public uint MagicNumber
            {
                get { return magicNumber; }
                set { magicNumber = value; }
            }

            public uint Size
            {
                get { return size; }
                set { size = value; }
            }

            public List<string> Version
            {
                get { return version; }
                set { version = value; }
            }

            public uint CheckSum
            {
                get { return checkSum; }
                set { checkSum = value; }
            }
        }
    }
}
