/*
 * Lists model-group names as string constants, which ModelHandler uses to pick the groups it tests
 * a device model against. A constant only matters when its value equals, case included, the name
 * attribute of a model-group element in Firmwares.xml. ModelHandler.DoesBelongToAnyGroup skips any
 * requested name that is not defined there, without raising an error. Being const, each value is
 * compiled into the code that references it, so callers in other assemblies must be rebuilt after
 * a value changes.
 */
using System;

namespace Fenvevo.Device.Controllers.FirmwareController.ModelHandling
{
	public class ModelGroupName
	{
		/// <summary>
		/// Values may contain spaces, as here and in the two Polaris names below, so compare
		/// against the stored text rather than the identifier.
		/// </summary>
		public const String FifthPlusA3 = "5thPlus A3";
		public const String DolphinNet = "DolphinNet";
		public const String DolphinNetPlus = "DolphinNetPlus";
        public const String Cassiopeia = "Cassiopeia";
        public const String Cassiopeia30 = "Cassiopeia30";
        public const String Treasure = "Treasure";
		public const String Falcon4 = "Falcon4";
		public const String Matsuri = "Matsuri";
		public const String Hanabi = "Hanabi";
		public const String Mercury = "Mercury";
		public const String Venus = "Venus";
		public const String Gaia = "Gaia";
		public const String Zeus = "Zeus";
		public const String Discovery30 = "Discovery30";
        public const String Discovery35 = "Discovery35";
		public const String SixthPrinter = "6thPrinter";
		public const String Jupiter = "Jupiter";
		public const String MatsuriHyPAS = "MatsuriHyPAS";
		public const String HanabiHyPAS = "HanabiHyPAS";
		public const String VenusPrinter = "VenusPrinter";
		public const String Venus2 = "Venus2";
		public const String Gaia2 = "Gaia2";
		public const String Mercury2 = "Mercury2";
		public const String Zeus2 = "Zeus2";
		public const String Jupiter2 = "Jupiter2";
		public const String Tomcat = "Tomcat";
		public const String PolarisBasic = "Polaris Basic";
		public const String PolarisHyPAS = "Polaris HyPAS";

		public const String EDiscovery3035 = "EDiscovery_30_35";
		public const String EGeminiPrinter = "EGemini_Printer";
		public const String EGeminiLed = "EGemini_LED";
        public const String ECassiopeia30 = "ECassiopeia30";
        public const String EDolphinNet = "EDolphinNet";
        public const String ETreasure = "ETreasure";
		public const String EGeminiHyPAS = "EGemini_HyPAS";
        public const String EDolphinBasic = "EDolphinBasic";
        public const String SixthA3Printer = "6thA3Printer";
        public const String MebiusPrt = "MebiusPRT";
        public const String MebiusMfpBasic = "MebiusMFP_Basic";
        public const String MebiusMfpHyPAS = "MebiusMFP_HyPAS";

        public const String Prius3540 = "Prius_3540";
        public const String Prius30 = "Prius30";

        /// <summary>
        /// These seven Sirius and Libra constants are exactly the list that
        /// ModelHandler.isDeviceSiriusLibra checks, so a new variant must be added there too.
        /// </summary>
        public const String SiriusMfpLcd = "SiriusMFP_LCD";
		public const String SiriusMfpTsi = "SiriusMFP_TSI";
		public const String SiriusPrt = "SiriusPRT";
		public const String LibraMfpLcd = "LibraMFP_LCD";
		public const String LibraMfpTsi = "LibraMFP_TSI";
		public const String LibraPrtLed = "LibraPRT_LED";
		public const String LibraPrtLcd = "LibraPRT_LCD";
        public const String Tomcat2 = "Tomcat2";
        public const String Zeus3 = "Zeus3";
        public const String Mercury3 = "Mercury3";

        /// <summary>
        /// The four Iris groups, together with IrisPrinter below, all count as upgradable over SOAP
        /// in ModelHandler.DoesModelSupportUpgradeBySoap.
        /// </summary>
        public const String Iris = "Iris";
        public const String Iris_High = "Iris_High";
        public const String Iris_Low = "Iris_Low";
        public const String Iris_Mono = "Iris_Mono";

		/// <summary>
		/// A name that starts with a digit cannot be a C# identifier, so these constants take an
		/// underscore prefix while the value keeps the digit. Most of this block is listed in
		/// ModelHandler.isDeviceWisecore4.
		/// </summary>
		public const String _6thPlus = "6thPlus";
		public const String Matsuri2_High = "Matsuri2_High";
		public const String Matsuri2_Low = "Matsuri2_Low";
		public const String Hanabi2_High = "Hanabi2_High";
		public const String Hanabi2_Low = "Hanabi2_Low";
		public const String IrisPrinter = "IrisPrinter";

	    /// <summary>
	    /// Every constant from here through the PolarisE_Hypas3in1 line is listed in
	    /// ModelHandler.isDeviceWisecore4.
	    /// </summary>
	    public const String Mebius_E_3in1 = "Mebius_E_3in1";
	    public const String Mebius_E_4in1 = "Mebius_E_4in1";
	    public const String Mebius_E_TASKalfa = "Mebius_E_TASKalfa";
	    public const String Mebius_E_Printer30 = "Mebius_E_Printer30";
        public const String Mebius_E_Printer35 = "Mebius_E_Printer35";
        public const String Mebius_E_Printer40 = "Mebius_E_Printer40";
        public const String Matsuri_Tenzan = "Matsuri_Tenzan";
		public const String Tenzan_Color = "Tenzan_Color";
        public const String PolarisE_Basic4in1 = "PolarisE_Basic4in1";
        public const String PolarisE_Basic3in1 = "PolarisE_Basic3in1";
        public const String PolarisE_Hypas4in1_55_60 = "PolarisE_Hypas4in1_55_60";
        public const String PolarisE_Hypas4in1_45 = "PolarisE_Hypas4in1_45";
        public const String PolarisE_Hypas3in1 = "PolarisE_Hypas3in1";

        /// <summary>
        /// Iris2 and Iris2_Mono appear in both the SOAP upgrade list and the isDeviceWisecore4
        /// list, so a model in those groups answers true to both checks.
        /// </summary>
        public const String _6thA4EPrinter = "6thA4EPrinter";
	    public const String Iris2 = "Iris2";
	    public const String Iris2_High = "Iris2_High";
	    public const String Iris2_Low = "Iris2_Low";
	    public const String Iris2_Mono = "Iris2_Mono";
	    public const String Perseus2_35 = "Perseus2_35";
        public const String Perseus2_40 = "Perseus2_40";
        public const String Perseus2_50 = "Perseus2_50";
        public const String Perseus2_30S = "Perseus2_30S";
		/// <summary>
		/// Zeus4 and its two 9003is variants are separate groups. DoesModelSupportUpgradeBySoap
		/// lists all three, while isDeviceSupportsElatec lists only Zeus4.
		/// </summary>
		public const String Zeus4 = "Zeus4";
		public const String Zeus49003isOnly= "Zeus49003isOnly";
		public const String Zeus4without9003is = "Zeus4without9003is";
		public const String PolarisE_Plus = "PolarisE_Plus";
		public const String PolarisE_Plus_without_Finisher= "PolarisE_Plus_without_Finisher";
		public const String PolarisE_Plus_with_Finisher = "PolarisE_Plus_with_Finisher";
		public const String _6thE_Plus = "6thE_Plus";
		public const String _6thA3S = "6thA3S";
		public const String IrisMonoPrinter = "IrisMonoPrinter";
		public const String Mercury4 = "Mercury4";
		/// <summary>
		/// Here the identifiers use an underscore where the values hold a dot: Matsuri2_5_High
		/// stores Matsuri2.5_High. The configuration must use the dotted form.
		/// </summary>
		public const String Matsuri2_5_High = "Matsuri2.5_High";
		public const String Matsuri2_5_Low = "Matsuri2.5_Low";
		public const String Hanabi2_5_High = "Hanabi2.5_High";
		public const String Hanabi2_5_Low = "Hanabi2.5_Low";
		/// <summary>
		/// All three Iris2020 groups are listed by both DoesModelSupportUpgradeBySoap and
		/// isDeviceSupportsElatec.
		/// </summary>
		public const String Iris2020_High = "Iris2020_High";
		public const String Iris2020_Low = "Iris2020_Low";
        public const String Iris2020_Mono = "Iris2020_Mono";
        /// <summary>
        /// Pictor and PictorEU are the only groups that isDeviceFirmwareUpgradeNotSupported checks.
        /// </summary>
        public const String Pictor = "Pictor";
        public const String PictorEU = "PictorEU";
	}
}
