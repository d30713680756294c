/*
 * Provides a lazily created, process-wide catalog of firmware and model data, read from two XML
 * files in a conf folder beside the executing assembly. Firmwares.xml supplies model groups,
 * firmware entries and category keywords, and snmp-oids.xml supplies SNMP OID names. Both files
 * are read once, in the private constructor reached through Instance, and a missing or malformed
 * file throws from there. Model groups are loaded before firmware entries because firmware
 * elements refer to groups by name. Afterwards, methods look up firmware by key, map keywords to
 * categories, match models or master-file text to codenames, and test a model's group membership.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Fenvevo.Device.Controllers.FirmwareController.ModelHandling
{
	public class ModelHandler
	{
		/// <summary>
		/// Name of the attribute holding the value of each element in snmp-oids.xml.
		/// </summary>
		private const string OID = "oid";
		private static ModelHandler instance;
		private static readonly object instanceLock = new object();	    
        
		/// <summary>
		/// Firmware entries keyed by their key attribute; a later element with the same key
		/// replaces an earlier one.
		/// </summary>
		private readonly Dictionary<string, FirmwareItem> firmwares = new Dictionary<string, FirmwareItem>();
        /// <summary>
        /// Maps each keyword to its category. GetCategoryByKeyword treats the keys as substrings
        /// and tests them in enumeration order.
        /// </summary>
        private readonly Dictionary<string, string> categories = new Dictionary<string, string>();

        /// <summary>
        /// This map and the next are keyed by category, not keyword, so when two keywords share a
        /// category the later element's info types win.
        /// </summary>
        private readonly Dictionary<string, string> kmFirmwareInfoTypes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> kmFirmwareInfoDetailTypes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> oidsDictionary;

		/// <summary>
		/// Maps a group name to its member model names; LoadModelGroups replaces both this map and
		/// the next one as a whole.
		/// </summary>
		private Dictionary<string, List<string>> _modelGroups = new Dictionary<string, List<string>>();
		/// <summary>
		/// Maps a model name to its certificate attribute text, or to an empty string when the
		/// attribute is absent.
		/// </summary>
		private Dictionary<string, string> _certificateModels = new Dictionary<string, string>();

		private ModelHandler()
		{
			// Firmwares load before OIDs. If either loader throws, the constructor fails, Instance
			// stays unset, and the next access tries again.
			LoadFirmwares();
			oidsDictionary = LoadOids();
		}

		private void LoadFirmwares()
		{
			var firmwareXmlDoc = new XmlDocument();
			// The path is resolved from the executing assembly's directory, not from the working
			// directory.
			string confPath = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + "\\conf\\Firmwares.xml";
			firmwareXmlDoc.Load(confPath);
			// Groups must be loaded here, before the loop below expands model-group references
			// through _modelGroups.
			LoadModelGroups(firmwareXmlDoc, out _modelGroups, out _certificateModels);

			var xmlNodeList = firmwareXmlDoc.SelectNodes("firmwares/firmware");
			if (xmlNodeList != null)
				for (var i = 0; i < xmlNodeList.Count; i++)
				{
					// key, type, category and compLogic are required. If one is absent,
					// GetNamedItem returns null and reading Value throws, which aborts the whole
					// load.
					var key = xmlNodeList[i].Attributes.GetNamedItem("key").Value;
					var type = xmlNodeList[i].Attributes.GetNamedItem("type").Value;
					var category = xmlNodeList[i].Attributes.GetNamedItem("category").Value;
					var compLogic = xmlNodeList[i].Attributes.GetNamedItem("compLogic").Value;
					// Optional attributes default to an empty string when absent.
					var codename = string.Empty;
					if (null != xmlNodeList[i].Attributes.GetNamedItem("codename"))
					{
						codename = xmlNodeList[i].Attributes.GetNamedItem("codename").Value ?? string.Empty;
					}

					var resetVersion = string.Empty;
					if (null != xmlNodeList[i].Attributes.GetNamedItem("resetVersion"))
					{
						resetVersion = xmlNodeList[i].Attributes.GetNamedItem("resetVersion").Value ?? string.Empty;
					}

					var optional = string.Empty;
					if (null != xmlNodeList[i].Attributes.GetNamedItem("optional"))
					{
						optional = xmlNodeList[i].Attributes.GetNamedItem("optional").Value ?? string.Empty;
					}

					// Directly listed models come first, then the members of each referenced group
					// in element order. Duplicates are kept.
					var models = new List<string>();
					var modelList = xmlNodeList[i].SelectNodes("model");
					if (modelList != null)
						for (var j = 0; j < modelList.Count; j++)
						{
							if (modelList[j].Attributes != null)
								models.Add(modelList[j].Attributes.GetNamedItem("name").Value);
						}
					var modelNodeList = xmlNodeList[i].SelectNodes("model-group");
					if (modelNodeList != null)
						foreach (XmlNode modelNode in modelNodeList)
						{
							if (modelNode.Attributes != null)
							{
								var model = modelNode.Attributes.GetNamedItem("name").Value ?? string.Empty;
								// A reference to an undefined group adds nothing rather than
								// failing.
								if (_modelGroups.ContainsKey(model))
								{
									models.AddRange(_modelGroups[model]);
								}
							}
						}

					// Example: a firmware element with model A and model-group G, where G holds B
					// and C, gets Models [A, B, C].
					firmwares[key] = new FirmwareItem(key, models.ToArray(), type, category, compLogic, codename, resetVersion, optional);
				}

            // This second pass reads the firmware-category elements into the keyword map and the
            // two info-type maps.
            xmlNodeList = firmwareXmlDoc.SelectNodes("firmwares/firmware-category");

            if (xmlNodeList == null)
                return;
            
            for (var i = 0; i < xmlNodeList.Count; i++)
			{
				// keyword and category are required here, while both info types default to empty.
				var keyword = xmlNodeList[i].Attributes.GetNamedItem("keyword").Value;
				var category = xmlNodeList[i].Attributes.GetNamedItem("category").Value;
				var kmFirmwareInfoType = xmlNodeList[i].Attributes.GetNamedItem("kmFirmwareInfoType") != null ? 
                    xmlNodeList[i].Attributes.GetNamedItem("kmFirmwareInfoType").Value : string.Empty;
				var kmFirmwareInfoDetailType = xmlNodeList[i].Attributes.GetNamedItem("kmFirmwareInfoDetailType") != null ? 
                    xmlNodeList[i].Attributes.GetNamedItem("kmFirmwareInfoDetailType").Value : string.Empty;

				categories[keyword] = category;
				KmFirmwareInfoTypes[category] = kmFirmwareInfoType;
				KmFirmwareInfoDetailTypes[category] = kmFirmwareInfoDetailType;
			}
		}

		private static void LoadModelGroups(XmlNode document, out Dictionary<string, List<string>> modelGroups, out Dictionary<string, string> certificateModels)
		{
			modelGroups = new Dictionary<string, List<string>>();
			certificateModels = new Dictionary<string, string>();
			var modelGroupNodes = document.SelectNodes("firmwares/model-group");
			if (modelGroupNodes != null)
				foreach (XmlNode modelGroupNode in modelGroupNodes)
				{
					if (modelGroupNode.Attributes != null)
					{
						// A model-group element without a name attribute throws here; one with an
						// empty name is skipped.
						var modelGroupName = modelGroupNode.Attributes.GetNamedItem("name").Value ?? string.Empty;
						if (!string.Empty.Equals(modelGroupName))
						{
							// A repeated group name starts a new list, dropping the models from
							// the earlier element.
							modelGroups[modelGroupName] = new List<string>();
							var modelNodes = modelGroupNode.SelectNodes("model");
							if (modelNodes != null)
								foreach (XmlNode modelNode in modelNodes)
								{
									if (modelNode.Attributes != null)
									{
										var modelName = modelNode.Attributes.GetNamedItem("name").Value ?? string.Empty;
										if (!string.Empty.Equals(modelName))
										{
											modelGroups[modelGroupName].Add(modelName);
										}

										// Each model element first resets its entry to empty. For
										// a model listed in several groups, the last element
										// decides the flag, even when that element carries no
										// certificate attribute.
										certificateModels[modelName] = string.Empty;
										if (modelNode.Attributes.GetNamedItem("certificate") != null)
										{
											var certificateFlag = modelNode.Attributes.GetNamedItem("certificate").Value ?? string.Empty;
											if (!string.Empty.Equals(certificateFlag))
											{
												certificateModels[modelName] = certificateFlag;
											}
										}
									}
								}
						}
					}
				}
		}

		private static Dictionary<string, string> LoadOids()
		{
			var tmpOids = new Dictionary<string, string>();
			var oidXmlDoc = new XmlDocument();
			string confPath = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + "\\conf\\snmp-oids.xml";
			oidXmlDoc.Load(confPath);
			var rootNode = oidXmlDoc.SelectSingleNode("/snmp-oid");
			if (rootNode != null)
			{
				var oidNodeList = rootNode.ChildNodes;
				if (oidNodeList != null)
				{
					foreach (XmlNode oid in oidNodeList)
					{
						// Comment nodes are skipped. Every other child must be an element with an
						// oid attribute, and its element name becomes the key.
						if (oid.NodeType != XmlNodeType.Comment)
						{
							var key = oid.Name;
							var value = oid.Attributes[OID].Value;
							// For duplicate element names the first one wins, unlike the firmware
							// map, where the last wins.
							if (!tmpOids.ContainsKey(key))
							{
								tmpOids.Add(key, value);
							}
						}
					}
				}
			}
			return tmpOids;
		}

		public static ModelHandler Instance
		{
			get
			{
				// The lock makes concurrent first calls build a single instance; every access
				// takes the lock, not only the first.
				lock (instanceLock)
				{
					if (instance == null)
						instance = new ModelHandler();
				}

				return instance;
			}
		}

		public Dictionary<string, string> OidsDictionary => oidsDictionary;

        /// <summary>
        /// Builds a new list on each call, in the dictionary's enumeration order.
        /// </summary>
        public List<String> Keywords
		{
			get
			{
				var keywords = new List<String>();
				foreach (var key in categories)
				{
					keywords.Add(key.Key);
				}
				return keywords;
			}
		}

		/// <summary>
		/// Returns the live dictionaries, so changes made by callers affect the shared instance.
		/// </summary>
		public Dictionary<string, string> KmFirmwareInfoTypes { get => kmFirmwareInfoTypes; }

		public Dictionary<string, string> KmFirmwareInfoDetailTypes { get => kmFirmwareInfoDetailTypes; }

        public FirmwareItem GetFirmwareByKey(String key)
		{
			return GetFirmwareByKey(key, false);
		}

		/// <summary>
		/// Tries an exact match first. Unless exactMatch is set, it then drops one trailing
		/// character at a time until two characters remain. Example: if ABCD is not a key, ABC and
		/// then AB are tried, and the first key present wins. A null key, or one shorter than two
		/// characters, returns null.
		/// </summary>
		public FirmwareItem GetFirmwareByKey(String key, Boolean exactMatch)
		{
			if (key == null || key.Length < 2)
				return null;

			if (firmwares.ContainsKey(key)) 
				return firmwares[key];
			
			if (exactMatch)
				return null;

			for (var k = key.Substring(0, key.Length - 1); k.Length >= 2; k = k.Substring(0, k.Length - 1))
			{
				if (firmwares.ContainsKey(k)) 
					return firmwares[k];
			}

			return null;
		}

		/// <summary>
		/// VER_CLUT2 is tested before the map, so it overrides any configured keyword that also
		/// occurs in the text. Otherwise the first map key found as a substring wins, and text with
		/// no match yields Other. A null keyword throws.
		/// </summary>
		public String GetCategoryByKeyword(String keyword)
		{
			if (keyword.Contains("VER_CLUT2"))
			{
				return "Color Table 2";
			}
			foreach (var ck in categories)
			{
				if (keyword.Contains(ck.Key))
				{
					return ck.Value; 
				}
			}
			return "Other";
		}

		/// <summary>
		/// Returns true when the master file text contains, case-sensitively, the key of any
		/// firmware whose codename equals codename. It returns false when no firmware has that
		/// codename.
		/// </summary>
		public bool IsFirmwareForCodename(string masterFileContents, string codename)
		{
			var supportedFirmwareKeyword = new List<string>();
			foreach (var kmFirmware in firmwares)
			{
				if (kmFirmware.Value.Codename != null && kmFirmware.Value.Codename.Equals(codename))
				{
					supportedFirmwareKeyword.Add(kmFirmware.Key);
				}
			}
			foreach (var keyword in supportedFirmwareKeyword)
			{
				if (masterFileContents.Contains(keyword))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects the models of every firmware with the given codename and looks for an exact,
		/// case-sensitive match. Any exception is reported as false.
		/// </summary>
		public bool IsModelMatchCodename(string model, string codename)
		{
			try
			{
				var supportedCodenameModel = new List<string>();
				foreach (var codenameItem in firmwares)
				{
					if (codenameItem.Value.Codename != null && codenameItem.Value.Codename.Equals(codename))
					{
						supportedCodenameModel.AddRange(codenameItem.Value.Models);
					}
				}
				foreach (var supportedModel in supportedCodenameModel)
				{
					if (supportedModel.Equals(model))
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// A model qualifies if it belongs to any listed group as loaded from Firmwares.xml; listed
		/// names not defined there are ignored.
		/// </summary>
		public bool DoesModelSupportUpgradeBySoap(string modelName)
		{
			string[] groupNames =
			{
				ModelGroupName.Venus2, 
				ModelGroupName.Gaia2, 
				ModelGroupName.Zeus2, 
				ModelGroupName.Mercury2, 
				ModelGroupName.Jupiter2, 
				ModelGroupName.Tomcat,
				ModelGroupName.Prius3540,
				ModelGroupName.Tomcat2,
				ModelGroupName.Zeus3,
				ModelGroupName.Mercury3,
				ModelGroupName.Iris,
				ModelGroupName.Iris_High,
				ModelGroupName.Iris_Low,
				ModelGroupName.Iris_Mono,
				ModelGroupName.IrisPrinter,
				ModelGroupName.Perseus2_35,
				ModelGroupName.Perseus2_40,
				ModelGroupName.Perseus2_50,
				ModelGroupName.Iris2,
                ModelGroupName.Iris2_High,
                ModelGroupName.Iris2_Low,
                ModelGroupName.Iris2_Mono,
				ModelGroupName.Zeus4,
				ModelGroupName.Zeus49003isOnly,
				ModelGroupName.Zeus4without9003is,
				ModelGroupName.IrisMonoPrinter,
				ModelGroupName.Mercury4,
				ModelGroupName.Iris2020_High,
				ModelGroupName.Iris2020_Low,
				ModelGroupName.Iris2020_Mono,
			};

			return DoesBelongToAnyGroup(modelName, groupNames);
		}

		public bool isDeviceWisecore4(string modelName)
		{
			string[] groupNames =
			{
				ModelGroupName._6thPlus,
				ModelGroupName.Matsuri2_High,
				ModelGroupName.Matsuri2_Low,
				ModelGroupName.Hanabi2_High,
				ModelGroupName.Hanabi2_Low,
				ModelGroupName.Matsuri_Tenzan,
				ModelGroupName.Mebius_E_3in1,
				ModelGroupName.Mebius_E_4in1,
				ModelGroupName.Mebius_E_TASKalfa,
				ModelGroupName.Mebius_E_Printer30,
				ModelGroupName.Mebius_E_Printer35,
				ModelGroupName.Mebius_E_Printer40,
				ModelGroupName.PolarisE_Basic4in1,
				ModelGroupName.PolarisE_Basic3in1,
				ModelGroupName.PolarisE_Hypas4in1_55_60,
				ModelGroupName.PolarisE_Hypas4in1_45,
				ModelGroupName.PolarisE_Hypas3in1,
				ModelGroupName._6thA4EPrinter,
				ModelGroupName.Perseus2_30S,
				ModelGroupName.PolarisE_Plus,
				ModelGroupName.PolarisE_Plus_with_Finisher,
				ModelGroupName.PolarisE_Plus_without_Finisher,
				ModelGroupName._6thE_Plus,
				ModelGroupName._6thA3S,
				ModelGroupName.Matsuri2_5_High,
				ModelGroupName.Matsuri2_5_Low,
				ModelGroupName.Hanabi2_5_High,
				ModelGroupName.Hanabi2_5_Low,
				ModelGroupName.Tenzan_Color,
				ModelGroupName.Iris2,
				ModelGroupName.Iris2_Mono,
			};

			return DoesBelongToAnyGroup(modelName, groupNames);
		}

		public bool isDeviceSiriusLibra(string modelName)
		{
			string[] groupNames = 
			{
				ModelGroupName.SiriusMfpLcd,
				ModelGroupName.SiriusMfpTsi,
				ModelGroupName.SiriusPrt,
				ModelGroupName.LibraMfpLcd,
				ModelGroupName.LibraMfpTsi,
				ModelGroupName.LibraPrtLcd,
				ModelGroupName.LibraPrtLed,
			};

			return DoesBelongToAnyGroup(modelName, groupNames);
		}

		public bool isDeviceFirmwareUpgradeNotSupported(string modelName)
		{
			string[] groupNames =
			{
				ModelGroupName.Pictor, 
				ModelGroupName.PictorEU,
			};

			return DoesBelongToAnyGroup(modelName, groupNames);
		}

		public bool isDeviceSupportsElatec(string modelName)
		{
			String[] groupNames =
			{
				ModelGroupName.Iris2020_High, 
				ModelGroupName.Iris2020_Low, 
				ModelGroupName.Iris2020_Mono, 
				ModelGroupName.Zeus4, 
				ModelGroupName.Iris2, 
				ModelGroupName.Iris2_High, 
				ModelGroupName.Iris2_Mono, 
			};

			return DoesBelongToAnyGroup(modelName, groupNames);
		}

		/// <summary>
		/// Keeps only requested names that are defined as groups, then checks membership by exact
		/// model name. Null groupNames or no match gives false. Example: for groups [Iris,
		/// Unknown], where Iris holds M1, M1 gives true and Unknown is skipped rather than
		/// throwing.
		/// </summary>
		public bool DoesBelongToAnyGroup(string modelName, IEnumerable<string> groupNames)
		{
			bool result = false;
			if (null != groupNames)
			{
				List<string> definedGroupNames = _modelGroups.Keys.ToList();
				List<string> groupList = new List<string>(groupNames);
				result = groupList.Where(definedGroupNames.Contains).Any(group => _modelGroups[group].Contains(modelName));
			}
			return result;
		}

		/// <summary>
		/// Returns the text True or False rather than a bool. It is True only when the model's
		/// certificate attribute contains the substring true, case-sensitively, so true gives True,
		/// TRUE gives False, and an unknown model gives False. A null modelName throws from
		/// ContainsKey.
		/// </summary>
		public String IsSupportCertificateValidation(String modelName)
		{
			string result = String.Empty;

			if (_certificateModels.ContainsKey(modelName))
			{
				result = _certificateModels[modelName].Contains("true").ToString();
			}
			else
				result = "False";

			return result;

		}
	}
}
