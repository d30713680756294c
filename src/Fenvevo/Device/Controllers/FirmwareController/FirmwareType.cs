/*
 * Holds firmware category names as string constants. Firmware.ParseDetails tests category text
 * with Contains(System), so any name containing that word, such as SystemSettingApp, also matches.
 * LocalFirmwareSource assigns CardReader to files whose path contains '.bix'.
 */
using log4net;

namespace Fenvevo.Device.Controllers.FirmwareController
{
    /// <summary>
    /// Sealed and made only of const members, but the implicit public constructor still allows
    /// instances to be created.
    /// </summary>
    public sealed class FirmwareType
    {

        /// <summary>
        /// Matched as a substring in ParseDetails, so joined lists such as 'Fax:System' also count
        /// as system firmware.
        /// </summary>
        public const string System = "System";
        public const string Fax = "Fax";
        public const string Engine = "Engine";
        public const string Scanner = "Scanner";
        public const string Panel = "Panel";
        public const string Motor = "Motor";
        public const string HighVolt = "HighVolt";
        public const string Mailbox = "Mailbox";
        public const string Finisher1000 = "Finisher 1000";
        public const string Finisher3000Main = "Finisher 3000 Main";
        public const string SleepCPU = "Sleep CPU";
        public const string OptionalLanguage = "Optional Language";
        public const string Dictionary = "Dictionary";
        public const string Feeder3000 = "Feeder 3000";
        public const string Feeder3000Ex = "Feeder 3000 ex";
        public const string Feeder500 = "Feeder 500";
        public const string Finisher3000Middle = "Finisher 3000 Middle";
        public const string Browser = "Browser";

        public const string DocumentProcessor = "Document Processor";
        public const string Feeder500Ex = "Feeder 500 ex";
        public const string OptionalCassette2 = "Optional Cassette 2";
        public const string OptionalCassette3 = "Optional Cassette 3";
        public const string OptionalCassette4 = "Optional Cassette 4";
        public const string Solution = "Solution";
        public const string SubPanel = "Sub Panel";
        public const string OCR = "OCR";
        public const string CopyColorTable1 = "Copy Color Table 1";
        public const string CopyColorTable2 = "Copy Color Table 2";
        public const string PrinterColorTable1 = "Printer Color Table 1";
        public const string PrinterColorTable2 = "Printer Color Table 2";
        public const string ECM = "ECM";
        public const string Finisher300Inner = "Inner Finisher 300";
        public const string FeederCommon = "Common Paper Feeder";
        public const string Finisher10003000Main = "Finisher 1000/3000 Main";
        public const string ProductLinePlatform = "Product Line Platform";

        // EXPF & CDP
        public const string ExtensionServicePlatform = "Extension Service Platform";
        public const string CommonBasicApp = "Common Basic App";
        public const string SystemSettingApp = "System Setting App";
        public const string MaintenaceApp = "Maintenance App";
        public const string CopyApp = "Copy App";
        public const string PrintApp = "Print App";
        public const string SendApp = "Send App";
        public const string BoxApp = "Box App";
        public const string FaxApp = "Fax App";
        public const string WebPageApp = "Web Page App";
        public const string AUTHApp = "Auth App";
        public const string ExternalPrintApp = "External Print App";
        public const string PanelControlSystemApp = "Panel Control App";
        public const string HomeApp = "Home App";
        public const string ServiceCooperationApp = "Service Cooperation App";

        // Function Category System (condition: only standard models)
        public const string ControllerFirmwarePackage = "System";
        public const string PackageVersionInfo = "Package version information";

        public const string FinisherSub = "Finisher Sub";
        public const string DFMailbox = "DF Mailbox";

        public const string MultisideTray = "Multiside tray";
        public const string Inserter = "Inserter";
        public const string ZFoldUnit = "Z-fold unit";

        public const string AISuperResolution = "Super-Resolution Imaging";
        public const string AIEmphasizeHandwriting = "Handwriting Enhancement";

        // ELATEC READER BIX FILE
        public const string CardReader = "Card reader";
     }
}
