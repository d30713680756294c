/*
 * Finds compatible network printers and supports upgrading their firmware. Every search (one host,
 * the local subnet or a given range) goes through SendPingToList, which spreads the addresses over
 * up to 256 long-running tasks. Each task pings its addresses, and for every host that answers,
 * CheckFwCompatibility reads the PnP ID and firmware versions over SNMP and matches them against
 * FirmwareSourceFile's package list. Matches go into the shared SearchResults dictionary under a
 * lock. Every SNMP helper gets its connection settings from GetSnmpParams, which reads the
 * FirmwareInstallation stored in the application properties under "CurrentInstance", so that entry
 * and FirmwareSourceFile must be set before any search.
 */
using Fenvevo.Core.Adaptors;
using Fenvevo.Core.Adaptors.Interfaces;
using Fenvevo.Core.Adaptors.Snmp;
using Fenvevo.Core.Adaptors.Soap;
using Fenvevo.Device.Controllers.FirmwareController;
using Fenvevo.Device.Controllers.FirmwareController.Upgraders;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FW_Upgrade_Tool.Cultures;
using FW_Upgrade_Tool.Resources;
using FW_Upgrade_Tool.Screens;
using log4net;

namespace FW_Upgrade_Tool.Classes
{
    public class FirmwareInstallation
    {
        /// <summary>
        /// A device passes the first compatibility check only if its PnP ID contains one of these
        /// values wrapped as ";MFG:&lt;value&gt;;".
        /// </summary>
        private static readonly string[] Manufacturers = { "Kyocera", "UTAX_TA", "TA_UTAX" };
        /// <summary>
        /// Timeout in milliseconds for each ping during a search, so an address that never answers
        /// holds its task for about one second.
        /// </summary>
        private readonly int PingTimeout = 1000; // in miliseconds
        /// <summary>
        /// Upper bound on the number of ping tasks one search starts; smaller ranges get one task
        /// per address.
        /// </summary>
        private const int PingTaskNum = 256;
        private static readonly ILog Log = LogManager.GetLogger("fenvevo.log");
        /// <summary>
        /// Static, so it is shared by every instance; PrinterAuthentication does its controller
        /// setup only while this is still zero.
        /// </summary>
        public static int loginretry = 0;
        /// <summary>
        /// Pairs a firmware package entry with the version the device reports for the same type;
        /// CheckFwCompatibility builds one per match.
        /// </summary>
        public class FirmwareInformation
        {
            public string Name { get; set; }
            public string FwType { get; set; }
            public string InstalledVersion { get; set; }
            public string NewVersion { get; set; }
        }

        public class PrinterInformation
        {
            public string PropertyName { get; set; }
            public string PropertyValue { get; set; }
        }

        /// <summary>
        /// Fields cut from fixed character positions of a version or package string;
        /// CheckFwCompatibility compares them between the device and the file.
        /// </summary>
        public class FirmwareVersionDetails
        {
            public string DevCode { get; set; }
            public string Type { get; set; }
            public string CustomerType { get; set; }
            public string ReleaseType { get; set; }

            /// <summary>
            /// Parse an FW Version / Package Name to get several details
            /// </summary>
            /// <param name="version">Raw input compared</param>
            /// <returns>result</returns>
            public static FirmwareVersionDetails Parse(string version)
            {
                // The input must hold at least ten characters, or Substring throws
                // ArgumentOutOfRangeException and the exception reaches the caller.
                string DevCode = version.Substring(0, 3);
                string Type = version.Substring(4, 2);
                string CustomerType = version.Substring(6, 2);
                string ReleaseType = version.Substring(9, 1);
                // The first character of Type chooses the layout. For "ABC.9DEF.G", Type becomes
                // "9DE" and CustomerType becomes "F". For "ABC.8DEF.G", Type becomes "8DEF" and
                // CustomerType is empty. In every case DevCode is "ABC" and ReleaseType is "G".
                switch (Type[0])
                {
                    case '8':
                    case 'B':
                        Type = version.Substring(4, 4);
                        CustomerType = string.Empty;
                        break;
                    case '9':
                        Type = version.Substring(4, 3);
                        CustomerType = version.Substring(7, 1);
                        break;
                    // 'H' keeps the two-character Type but clears CustomerType, so customer-type
                    // comparison between two such strings always succeeds.
                    case 'H':
                        CustomerType = string.Empty;
                        break;
                    default:
                        break;
                }

                FirmwareVersionDetails result = new FirmwareVersionDetails
                {
                    DevCode = DevCode,
                    Type = Type,
                    CustomerType = CustomerType,
                    ReleaseType = ReleaseType
                };

                return result;
            }
        }

        public enum CompatibilityErrors
        {
            PingError = 0,
            PnpIdError,
            FwVersionsError,
            DifferentCustomerTypeOrReleaseType,
            NoCompatibleFwType,
        }

        /// <summary>
        /// GetSnmpParams reads these settings through the instance stored in the application
        /// properties, not necessarily through this object.
        /// </summary>
        public UserSettings CurrentSettings { get; set; }
        public S_11_01 DeviceSelectionScreen { get; set; }
        public S_11_05 NetworkSearchScreen { get; set; }
        /// <summary>
        /// Must be set before any search, because CheckFwCompatibility reads its package list and
        /// its SkipCompatibleCheck flag without a null check.
        /// </summary>
        public FirmwareFile FirmwareSourceFile { get; set; }
        public NetworkPrinter TargetPrinter { get; set; }
        /// <summary>
        /// Replaced with a new dictionary at the start of each search. The key is the device's
        /// address as a string, and it is filled concurrently by the ping tasks.
        /// </summary>
        public Dictionary<string, NetworkPrinter> SearchResults { get; set; }
        /// <summary>
        /// Set by PrinterAuthentication and passed to the firmware controller.
        /// </summary>
        public SoapParams soapParams { get; set; }

        public FirmwareInstallation()
        {
            CurrentSettings = new UserSettings();
            DeviceSelectionScreen = new S_11_01();
            NetworkSearchScreen = new S_11_05();
        }

        /// <summary>
        /// Search a device on network by a given IP address or Hostname.
        /// </summary>
        /// <param name="IpAddressOrHostname">IP address or hostname of the device to search for.</param>
        public void CheckSpecificIpAddressOrHostname(string IpAddressOrHostname)
        {
            // Cleared first, so TargetPrinter stays null when the name does not resolve or no
            // compatible device answers.
            TargetPrinter = null;

            IPAddress deviceOuterIp = GetIpAddressFromString(IpAddressOrHostname);
            NetworkPrinter printer = null;
            if (deviceOuterIp != null)
            {
                // A null end address makes SendPingToList check just this one address, so
                // SearchResults holds at most one entry and the loop takes it.
                SendPingToList(deviceOuterIp, null, CancellationToken.None);
                foreach (var result in SearchResults)
                {
                    printer = result.Value;
                    break;
                }
            }

            TargetPrinter = printer;
        }

        /// <summary>
        /// Search on Local Network for all available Printers.
        /// </summary>
        /// <param name="token">Cancellation token for aborting the search process.</param>
        public void SearchLocalNetwork(CancellationToken token)
        {
            // Uses the IPv4 address the OS would send from, and the mask of the interface that
            // carries it. If either is missing, the method returns without searching.
            IPAddress localIP = GetLocalIp();
            if (localIP == null)
            {
                return;
            }

            IPAddress subnetMask = GetSubnetMask(localIP);
            if (subnetMask == null)
            {
                return;
            }

            byte[] localAddressBytes = localIP.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();
            if (localAddressBytes.Length != subnetMaskBytes.Length)
            {
                return;
            }

            byte[] networkAddress = new byte[localAddressBytes.Length];

            // üîπ T√≠nh ƒë·ªãa ch·ªâ m·∫°ng (Network Address)
            for (int i = 0; i < networkAddress.Length; i++)
            {
                // ANDing each byte with the mask gives the network address. With a mask ending in
                // 0, the last byte becomes 0.
                networkAddress[i] = (byte)(localAddressBytes[i] & subnetMaskBytes[i]);
            }

            byte[] firstIpAddress = new byte[networkAddress.Length];
            for (int i = 0; i < firstIpAddress.Length; i++)
            {
                // Sets the lowest bit of the last byte so the network address itself is skipped.
                // With a 24-bit mask the last byte becomes 1.
                firstIpAddress[i] = i == firstIpAddress.Length - 1 ? (byte)(networkAddress[i] | 0x01) : (byte)(networkAddress[i] | 0x00);
            }
            
            // üîπ T√≠nh ƒë·ªãa ch·ªâ Broadcast (Broadcast Address)
            byte[] invertedSubnetMask = new byte[subnetMaskBytes.Length];
            for (int i = 0; i < invertedSubnetMask.Length; i++)
            {
                invertedSubnetMask[i] = (byte)~subnetMaskBytes[i];
            }

            byte[] lastIpAddress = new byte[localAddressBytes.Length];
            for (int i = 0; i < lastIpAddress.Length; i++)
            {
                // The host bits come from the inverted mask, but the last byte's lowest bit is
                // cleared to skip the broadcast address. With a 24-bit mask the inverted last byte
                // 0xFF & 0xFE gives 254.
                lastIpAddress[i] = i == lastIpAddress.Length - 1 ? (byte)(networkAddress[i] | (invertedSubnetMask[i] & 0xFE)) : (byte)(networkAddress[i] | (invertedSubnetMask[i] & 0xFF));
            }

            IPAddress computedStartIp = new IPAddress(firstIpAddress);
            IPAddress computedEndIp = new IPAddress(lastIpAddress);

            // Under a 24-bit mask this pings hosts .1 to .254 of the local network. The search
            // blocks until all pings end, or throws when the token is cancelled.
            SearchIpRange(computedStartIp, computedEndIp, token);
        }

        /// <summary>
        /// Search devices in a given IP Range
        /// </summary>
        /// <param name="StartParam">Start IP of the range</param>
        /// <param name="EndParam">Last IP of the range</param>
        /// <param name="token">Cancellation token for aborting the search process.</param>
        public void SearchIpRange(IPAddress StartParam, IPAddress EndParam, CancellationToken token)
        {
            // Both addresses must be IPv4. A range whose end is below its start finds nothing, and
            // SearchResults is left empty.
            SendPingToList(StartParam, EndParam, token);
        }

        /// <summary>
        /// Send ping to every valids IPs in a given IP Range and do a compatibility check with the current selected FW file.
        /// </summary>
        /// <param name="startIp">Start IP of the range</param>
        /// <param name="endIp">Last IP of the range (can be null)</param>
        /// <param name="token">Cancellation token for aborting the process.</param>
        private void SendPingToList(IPAddress startIp, IPAddress endIp, CancellationToken token)
        {
            // Created before any task starts, because PingAndCheckCompatibility both locks on it
            // and adds to it.
            SearchResults = new Dictionary<string, NetworkPrinter>();

            if (endIp == null)
            {
                endIp = startIp; // H·ªó tr·ª£ ping 1 IP duy nh·∫•t
            }
            uint startValue = IPAddressToUInt32(startIp);
            uint endValue = IPAddressToUInt32(endIp);
            // A range that ends below its start holds no address, so nothing is searched.
            if (endValue < startValue)
            {
                return;
            }
            // Inclusive count of addresses.
            uint ipRange = endValue - startValue + 1;

            // Example: 1000 addresses give 256 tasks of ceil(1000/256) = 4 addresses each. Task s
            // covers offsets 4s to 4s+3, so tasks 250 and above find their first offset past the
            // end and stop at once.
            uint taskNum = Math.Min(PingTaskNum, ipRange);
            uint ipNum = (uint)Math.Ceiling((double) ipRange / taskNum);
            List<Task> currentTasks = new List<Task>();

            Log.Info($"Start to send ping to {startIp.ToString()} ~ {endIp.ToString()}: ({(endValue - startValue + 1)})");
            for (uint i = 0; i < taskNum; i++)
            {
                // Task to send bundles of pings
                Task pingTask = Task.Factory.StartNew(new Action<object>((s) =>
                {
                    // s is the task number passed as state, so every task gets its own slice
                    // without capturing the loop variable.
                    uint Index = startValue + ipNum * (uint)s;
                    for (uint j = 0; j < ipNum; j++)
                    {
                        // Check Cancellation Request
                        token.ThrowIfCancellationRequested();

                        // The last slices can run past endValue because the count is rounded up;
                        // this stops them there.
                        if (Index + j > endValue)
                        {
                            break;
                        }
                        IPAddress pingIp = UInt32ToIPAddress(Index + j);

                        // Runs the ping and the SNMP checks one after another for each address in
                        // the slice, so a slice of 4 responding devices takes four full checks.
                        PingAndCheckCompatibility(pingIp, token);
                    }
                }), i, token, TaskCreationOptions.LongRunning, TaskScheduler.Current);

                // Cancellation surfaces from Task.WaitAll as OperationCanceledException and
                // reaches the caller of the search.
                currentTasks.Add(pingTask);
            }
            // Th·ª±c hi·ªán ping to√†n b·ªô IP theo batch
            Task.WaitAll(currentTasks.ToArray(), token);
        }

        /// <summary>
        /// Send ping and search devices
        /// </summary>
        /// <param name="ip"></param>
        private void PingAndCheckCompatibility(IPAddress ip, CancellationToken token)
        {
            // A new Ping for each address, disposed after use, because many tasks run
            // concurrently.
            using(Ping ping = new Ping())
            {
                // Check Cancellation Request
                token.ThrowIfCancellationRequested();

                PingReply reply = null;
                try
                {
                    // Any exception from Send leaves reply null, so the address is treated as
                    // silent.
                    reply = ping.Send(ip, PingTimeout);
                }
                catch (Exception)
                {

                }
                
                // N·∫øu thi·∫øt b·ªã ph·∫£n h·ªìi, ki·ªÉm tra xem c√≥ h·ªó tr·ª£ ƒê·ªãnh h∆∞·ªõng FW hay kh√¥ng
                if (reply != null && reply.Status == IPStatus.Success)
                {
                    // Check Cancellation Request
                    token.ThrowIfCancellationRequested();

                    // Uses the address from the reply. The device is kept only if its firmware
                    // matches the loaded package.
                    NetworkPrinter device = CheckFwCompatibility(reply.Address, token);

                    // N·∫øu thi·∫øt b·ªã h·ªó tr·ª£ ƒê·ªãnh h∆∞·ªõng FW, th√™m v√†o danh s√°ch k·∫øt qu·∫£ t√¨m ki·∫øm
                    if (device != null)
                    {
                        // The ping tasks share the dictionary, so the check and the add happen
                        // together under the lock; a duplicate address is not added twice.
                        lock (SearchResults)
                        {
                            if (!SearchResults.ContainsKey(reply.Address.ToString()))
                            {
                                SearchResults.Add(reply.Address.ToString(), device);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send SNMP Get and GetNext requests to get necessary information and check firmware compatibility.
        /// </summary>
        /// <param name="IpAddr">IP address of the device to check.</param>
        /// <param name="token">Cancellation token for aborting the process.</param>
        /// <returns>null if the device is incompatible, else return a NetworkPrinter object.</returns>
        private NetworkPrinter CheckFwCompatibility(IPAddress IpAddr, CancellationToken token)
        {
            // Check Cancellation Request
            token.ThrowIfCancellationRequested();

            // SNMP Get PnP ID -> Check compatible Device
            string PnpID = SnmpGet(IpAddr, VariableResources.SNMP_OID_PNP_ID);
            // The device must answer the PnP ID request and carry one of the manufacturer tags;
            // otherwise no further SNMP requests are sent.
            if (string.IsNullOrEmpty(PnpID) || Manufacturers.FirstOrDefault(v => PnpID.Contains(";MFG:" + v + ";")) == null)
            {
                return null;
            }

            // Check Cancellation Request
            token.ThrowIfCancellationRequested();

            // SNMP Get Next Firmware Versions for checking Compatibility
            List<string> FwVersionStrings = SnmpWalk(IpAddr, VariableResources.SNMP_OID_FW_VERSIONS);
            // A device that reports no firmware versions cannot be matched and is dropped.
            if (FwVersionStrings.Count == 0)
            {
                return null;
            }

            List<FirmwareFile.PackageFirmware> FwListInFile = FirmwareSourceFile.PackageFwList;
            List<FirmwareInformation> FwVersionsInDevice = new List<FirmwareInformation>();

            // For each reported version, the first package entry of the same type that also passes
            // IsCompatibleType is recorded, and the rest of the package list is not searched.
            foreach (var FwVersionStr in FwVersionStrings)
            {
                FirmwareVersionDetails fwDetails = FirmwareVersionDetails.Parse(FwVersionStr);

                bool deviceTypeFound = false;
                bool fileVersionCompatible = false;

                foreach (FirmwareFile.PackageFirmware fwInFile in FwListInFile)
                {
                    // Check Cancellation Request
                    token.ThrowIfCancellationRequested();

                    // Each package version is parsed again for every device version, so malformed
                    // package strings throw here as well.
                    FirmwareVersionDetails fileFwDetails = FirmwareVersionDetails.Parse(fwInFile.Version);

                    // 1. Check Type
                    if (IsSameType(fwDetails, fileFwDetails))
                    {
                        deviceTypeFound = true;
                        // 1.1 Check device and version file compatibility
                        if (IsCompatibleType(fwDetails, fileFwDetails, FirmwareSourceFile.SkipCompatibleCheck))
                        {
                            fileVersionCompatible = true;

                            // N·∫øu gi·ªëng type v√† t∆∞∆°ng th√≠ch ‚Üí Th√™m v√†o danh s√°ch c·∫≠p nh·∫≠t
                            FwVersionsInDevice.Add(new FirmwareInformation
                            {
                                Name = fwInFile.Name,
                                FwType = fwInFile.Type,
                                InstalledVersion = FwVersionStr,
                                NewVersion = fwInFile.Version
                            });
                            break; // Tho√°t kh·ªèi v√≤ng l·∫∑p, v√¨ ƒë√£ t√¨m ƒë∆∞·ª£c phi√™n b·∫£n t∆∞∆°ng th√≠ch
                        }
                    }
                }

                // N·∫øu kh√¥ng c√≥ phi√™n b·∫£n n√†o t∆∞∆°ng th√≠ch v·ªõi Type ƒë√≥
                if (!fileVersionCompatible)
                {
                    // Outcomes per version: if the package has the type and a compatible entry, it
                    // is recorded. If the package has the type but no entry is compatible, the
                    // whole device is rejected. If the package lacks the type, the version is
                    // ignored.
                    if(deviceTypeFound)
                    {
                        return null;
                    }
                }
            }

            // Ki·ªÉm tra k·∫øt qu·∫£ c·∫≠p nh·∫≠t
            if(FwVersionsInDevice.Count() <= 0)
            {
                return null;
            }

            // Return a network printer if everything is OK
            return new NetworkPrinter(IpAddr, FwVersionsInDevice, FirmwareSourceFile.SkipCompatibleCheck);
        }

        private bool IsSameType(FirmwareVersionDetails devVersion, FirmwareVersionDetails fileVersion)
        {
            // Exact, case-sensitive comparison of the parsed Type, so "8DEF" and "8DE" never
            // match.
            return devVersion.Type.Equals(fileVersion.Type);
        }

        /// <summary>
        /// The checks run in order and stop at the first failure; DevCode is checked first.
        /// </summary>
        private bool IsCompatibleType(FirmwareVersionDetails devVersion, FirmwareVersionDetails fileVersion, bool skipCompatibleCheck)
        {
            // 1.1.1 Check device and version file compatibility
            if (!IsCompatibleDevCode(devVersion, fileVersion, skipCompatibleCheck))
            {
                return false;
            }
            // 1.1.2 Check Customer Type
            if (!IsCompatibleCustomerType(devVersion, fileVersion, skipCompatibleCheck))
            {
                return false;
            }
            // 1.1.3 Check Release Type
            if (!IsCompatibleReleaseType(devVersion, fileVersion, skipCompatibleCheck))
            {
                return false;
            }

            return true;
        }

        private bool IsCompatibleDevCode(FirmwareVersionDetails devVersion, FirmwareVersionDetails fileVersion, bool skipCompatibleCheck)
        {
            // Ignores the skip flag, so DevCode must always match even when the other two checks
            // are skipped.
            return devVersion.DevCode.Equals(fileVersion.DevCode);
        }

        private bool IsCompatibleCustomerType(FirmwareVersionDetails devVersion, FirmwareVersionDetails fileVersion, bool skipCompatibleCheck)
        {
            // When the flag is set, customer type always passes; this includes the empty values
            // produced for types starting with '8', 'B' or 'H'.
            return skipCompatibleCheck || devVersion.CustomerType.Equals(fileVersion.CustomerType);
        }

        private bool IsCompatibleReleaseType(FirmwareVersionDetails devVersion, FirmwareVersionDetails fileVersion, bool skipCompatibleCheck)
        {
            return skipCompatibleCheck || devVersion.ReleaseType.Equals(fileVersion.ReleaseType);
        }

        /// <summary>
        /// Snmp Get
        /// </summary>
        /// <param name="IpAddr">IP address of the device</param>
        /// <param name="OID">OID that needed to send</param>
        /// <returns>Value corresponding to the OID</returns>
        public static string SnmpGet(IPAddress IpAddr, string OID)
        {
            // Stays null on any failure: exception, no reply or an SNMP error status. Callers must
            // handle null.
            string result = null;
            try
            {
                // GetSnmpParams can throw when the "CurrentInstance" property is missing or a
                // stored password cannot be decrypted; the catch below turns that into null as
                // well.
                SnmpTarget target = new SnmpTarget(GetSnmpParams(IpAddr).ToHashtable());
                ISnmpAdaptor ia = AdaptorFactory.Instance.GetSnmpAdaptor();
                SnmpData r = ia.SendGet(target, OID);
                if (r != null && r.OpStatus == SnmpData.OperationStatus.NoError)
                {
                    // Only the first variable binding of the reply is read.
                    result = r.ToValue(0).ToString();
                }
            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Snmp GetNext
        /// </summary>
        /// <param name="IpAddr">IP address of the device</param>
        /// <param name="OID">OID that needed to send</param>
        /// <returns>Value corresponding to the OID</returns>
        public static string SnmpGetNext(IPAddress IpAddr, string OID)
        {
            // Same contract as SnmpGet, but it returns the value of the next OID after the one
            // given, not the OID itself.
            string result = null;
            try
            {
                SnmpTarget target = new SnmpTarget(GetSnmpParams(IpAddr).ToHashtable());
                ISnmpAdaptor ia = AdaptorFactory.Instance.GetSnmpAdaptor();
                SnmpData r = ia.SendGetNext(target, OID);
                if (r != null && r.OpStatus == SnmpData.OperationStatus.NoError)
                {
                    result = r.ToValue(0).ToString();
                }
            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Get Local IPv4 Address
        /// </summary>
        /// <returns>IPv4 of local address</returns>
        public static IPAddress GetLocalIp()
        {
            // Connecting a datagram socket sends no packet; it only makes the OS pick the route,
            // so LocalEndPoint shows the local address used for outgoing traffic.
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    socket.Connect("8.8.8.8", 65530);
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    return endPoint.Address;
                }
            }
            catch (Exception)
            {
                // Fallback when the connect fails: the first IPv4 address registered for the host
                // name, which may belong to a different interface.
                foreach (var address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return address;
                    }
                }
            }

            return null;
        }

        public static SnmpParams GetSnmpParams(IPAddress IpAddr)
        {
            // Works only when the application properties hold a FirmwareInstallation under
            // "CurrentInstance"; otherwise reading CurrentSettings throws NullReferenceException.
            FirmwareInstallation CurrentInstance = Application.Current.Properties["CurrentInstance"] as FirmwareInstallation;
            UserSettings CurrentSettings = CurrentInstance.CurrentSettings;

            SnmpParams snmpParams = new SnmpParams(IpAddr.ToString());
            // Any value of SV002 other than "v1v2c" selects SNMPv3.
            if (CurrentSettings.SV002.Equals("v1v2c"))
            {
                snmpParams.Protocol = SnmpParams.ProtocolVersion.V2;
                snmpParams.ReadCommunity = CurrentSettings.SV003;
            }
            else
            {
                snmpParams.Protocol = SnmpParams.ProtocolVersion.V3;
                snmpParams.User = CurrentSettings.SV004;

                // Security level: SV005 and SV008 both true give AUTH_PRIV, only SV005 gives
                // AUTH_NO_PRIV, and every other combination, including SV008 alone, gives
                // NO_AUTH_NO_PRIV.
                if (CurrentSettings.SV005 == true && CurrentSettings.SV008 == true)
                {
                    snmpParams.Level = SnmpParams.SecLevel.AUTH_PRIV;
                }
                else if (CurrentSettings.SV005 == true && CurrentSettings.SV008 == false)
                {
                    snmpParams.Level = SnmpParams.SecLevel.AUTH_NO_PRIV;
                }
                else
                {
                    snmpParams.Level = SnmpParams.SecLevel.NO_AUTH_NO_PRIV;
                }

                if (CurrentSettings.SV005 == true)
                {
                    // The password is stored encrypted and Base64 encoded; a value that fails to
                    // decode or decrypt throws from here.
                    snmpParams.Password = AesDecryptString(VariableResources.SECRET_KEY, CurrentSettings.SV006);
                    // SV007 is compared against localized resource strings, so it must hold the
                    // display text of the current culture. Text that matches none of them falls
                    // back to HMAC192SHA256.
                    if (CurrentSettings.SV007.Equals(Cultures.Resources.MSG_S1102_P6_1))
                    {
                        snmpParams.Hash = SnmpParams.AuthProtocol.HMAC128SHA224;
                    }
                    else if (CurrentSettings.SV007.Equals(Cultures.Resources.MSG_S1102_P6_2))
                    {
                        snmpParams.Hash = SnmpParams.AuthProtocol.HMAC192SHA256;
                    }
                    else if (CurrentSettings.SV007.Equals(Cultures.Resources.MSG_S1102_P6_3))
                    {
                        snmpParams.Hash = SnmpParams.AuthProtocol.HMAC256SHA384;
                    }
                    else if (CurrentSettings.SV007.Equals(Cultures.Resources.MSG_S1102_P6_4))
                    {
                        snmpParams.Hash = SnmpParams.AuthProtocol.HMAC384SHA512;
                    }
                    else if (CurrentSettings.SV007.Equals(Cultures.Resources.MSG_S1102_P6_5))
                    {
                        snmpParams.Hash = SnmpParams.AuthProtocol.MD5;
                    }
                    else if (CurrentSettings.SV007.Equals(Cultures.Resources.MSG_S1102_P6_6))
                    {
                        snmpParams.Hash = SnmpParams.AuthProtocol.SHA;
                    }
                    else
                    {
                        snmpParams.Hash = SnmpParams.AuthProtocol.HMAC192SHA256;
                    }
                }

                // Privacy settings are applied whenever SV008 is true, even when the security
                // level chosen above is NO_AUTH_NO_PRIV.
                if (CurrentSettings.SV008 == true)
                {
                    snmpParams.PrivacyPassword = AesDecryptString(VariableResources.SECRET_KEY, CurrentSettings.SV009);
                    // Only the exact text of MSG_S1102_P9_1 selects AES; any other value selects
                    // AES256.
                    if (CurrentSettings.SV010.Equals(Cultures.Resources.MSG_S1102_P9_1))
                    {
                        snmpParams.Encryption = SnmpParams.PrivProtocol.AES;
                    }
                    else
                    {
                        snmpParams.Encryption = SnmpParams.PrivProtocol.AES256;
                    }
                }
            }

            return snmpParams;
        }

        /// <summary>
        /// Walks the subtree under OID with repeated GetNext requests. It returns the non-empty
        /// values in reply order, or an empty list when the first request fails.
        /// </summary>
        public static List<string> SnmpWalk(IPAddress IpAddr, string OID)
        {
            List<string> WalkResults = new List<string>();
            try
            {
                SnmpTarget target = new SnmpTarget(GetSnmpParams(IpAddr).ToHashtable());
                ISnmpAdaptor ia = AdaptorFactory.Instance.GetSnmpAdaptor();
                SnmpData reply = ia.SendGetNext(target, OID);
                string replyOid = string.Empty;
                // Continues only while the returned OID still starts with the requested OID text;
                // the first OID outside it ends the walk.
                while (reply != null && reply.OpStatus == SnmpData.OperationStatus.NoError && reply.GetOid(0).StartsWith(OID))
                {
                    string result = reply.ToValue(0).ToString();
                    if (!string.IsNullOrEmpty(result))
                    {
                        WalkResults.Add(result);
                    }
                    replyOid = reply.GetOid(0);
                    // Each request continues from the OID just returned, so the walk moves forward
                    // through the table one entry at a time.
                    reply = ia.SendGetNext(target, replyOid);
                }
            }
            catch (Exception)
            {
                // Values collected before the exception are still returned, so a walk cut short by
                // a timeout yields a partial list.
                return WalkResults;
            }
            return WalkResults;
        }

        /// <summary>
        /// Returns the first gateway of the interface that carries the local IPv4 address, or null
        /// if no interface carries it.
        /// </summary>
        public static IPAddress GetDefaultGateway()
        {
            IPAddress localIP = GetLocalIp();
            foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach(UnicastIPAddressInformation unicastInfo in network.GetIPProperties().UnicastAddresses)
                {
                    if(unicastInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if(localIP.Equals(unicastInfo.Address))
                        {
                            return network.GetIPProperties().GatewayAddresses[0].Address;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the IPv4 mask of the interface whose address equals localIP, or null when none
        /// matches, which makes SearchLocalNetwork stop.
        /// </summary>
        public static IPAddress GetSubnetMask(IPAddress localIP)
        {
            foreach(NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach(var unicastAddress in network.GetIPProperties().UnicastAddresses)
                {
                    if(unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (localIP.Equals(unicastAddress.Address))
                        {
                            return unicastAddress.IPv4Mask;
                        }
                    }
                }
            }
            return null;
        }

        public static uint IPAddressToUInt32(IPAddress address)
        {
            // Big-endian packing: the bytes 1, 2, 3, 4 become 0x01020304 = 16909060. Only the
            // first four bytes are read, so callers pass IPv4 addresses.
            return ((uint)address.GetAddressBytes()[0] << 24) | ((uint)address.GetAddressBytes()[1] << 16) | ((uint)address.GetAddressBytes()[2] << 8) | address.GetAddressBytes()[3];
        }

        public static IPAddress UInt32ToIPAddress(uint address)
        {
            // Inverse of IPAddressToUInt32: 16909060 becomes the bytes 1, 2, 3, 4, highest byte
            // first.
            byte[] result = new byte[] {
                (byte)((address >> 24) & 0xFF),
                (byte)((address >> 16) & 0xFF),
                (byte)((address >> 8) & 0xFF),
                (byte)(address & 0xFF) };
            return new IPAddress(result);
        }

        public static string AesEncryptString(string key, string plainText)
        {
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // The key string's bytes become the AES key, so their length must be a valid AES
                // key size (16, 24 or 32), or setting Key throws.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // Read only after the writer is disposed, because disposing it flushes the
                        // CryptoStream and writes the final padded block; ToArray still works on a
                        // closed MemoryStream.
                        array = memoryStream.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(array);
        }

        public static string AesDecryptString(string key, string cipherText)
        {
            byte[] iv = new byte[16];
            // The input must be Base64, or FromBase64String throws FormatException before any
            // decryption.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                // The key string must produce the same key bytes that were used when the value was
                // encrypted, or decryption fails with a padding error.
                aes.Key = Encoding.Default.GetBytes(key);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(buffer))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }

        public static bool IsValidIpAddress(string IpAddress)
        {
            IPAddress result;
            // Unparseable text returns false, so GetIpAddressFromString then tries it as a host
            // name.
            if (!IPAddress.TryParse(IpAddress, out result)) return false;

            uint checkIp = IPAddressToUInt32(result);
            // Rejects the all-zero and all-ones values, so neither address can be used as a search
            // target.
            if (checkIp == 0 || checkIp == uint.MaxValue)
            {
                return false;
            }

            return true;
        }

        public static IPAddress GetIpAddressFromString(string IpAddressOrHostname)
        {
            if (IsValidIpAddress(IpAddressOrHostname))
            {
                // A valid literal is used as it is, with no DNS lookup.
                return IPAddress.Parse(IpAddressOrHostname);
            }
            else
            {
                try
                {
                    // Returns the first IPv4 entry of the lookup. It returns null when the name
                    // does not resolve or has only non-IPv4 addresses.
                    var addresses = Dns.GetHostEntry(IpAddressOrHostname).AddressList;
                    foreach (var address in addresses)
                    {
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                            return address;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when the device already has the same or a newer build, so NetworkPrinter
        /// leaves that firmware out of FwToInstall.
        /// </summary>
        public static bool IsDeviceFirmwareNewer(string fromFile, string fromDevice)
        {
            try
            {
                // Get Development Version
                int devVersionInFile = int.Parse(fromFile.Substring(10, 2));
                // Compares the two-digit field at positions 10 and 11 first. A file value of 03
                // against a device value of 05 returns true, because 3 < 5.
                int devVersionInDevice = int.Parse(fromDevice.Substring(10, 2));

                if (devVersionInFile == devVersionInDevice)
                {
                    // Get Serial Number
                    int serialNumInFile = int.Parse(fromFile.Substring(13));
                    // Used only when that field is equal: everything from position 13 on is
                    // compared as an integer. A file value of 120 against a device value of 118
                    // returns false, so the firmware is installed.
                    int serialNumInDevice = int.Parse(fromDevice.Substring(13));

                    return serialNumInFile <= serialNumInDevice;
                }
                else
                {
                    return devVersionInFile < devVersionInDevice;
                }
            }
            catch (Exception)
            {
                // Any string too short or not numeric at these positions returns false, which
                // means the firmware is queued for install.
                return false;
            }
        }

        /// <summary>
        /// Watches a device through a firmware update by ping alone. It returns true if the device
        /// is answering when the wait ends and false if it stays silent or an exception occurs.
        /// </summary>
        public static async Task<bool> GetFwInstallationStatus(IPAddress IpAddr, long prevSysUptime)
        {
            bool isRunning = false;
            using Ping pingSender = new Ping();
            
            try // L·ªói printer timeout
            {
                // t·∫°o Target connect SNMP c·ªßa printer
                SnmpParams snmpParams = GetSnmpParams(IpAddr);
                snmpParams.Timeout = 2000; // 2 gi√¢y timeout
                snmpParams.Retry = 1;      // Gi·∫£m s·ªë l·∫ßn retry
                int pingTimeout = 1000; // in miliseconds
                int pingRetryNum = 5; // S·ªë l·∫ßn ping l·ªói tr∆∞·ªõc khi x√°c nh·∫≠n l·ªói

                SnmpTarget target = new SnmpTarget(snmpParams.ToHashtable());
                var adaptorFactory = AdaptorFactory.Instance;
                
                // B·∫Øt ƒë·∫ßu ƒë·∫øm th·ªùi gian
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                int failed = 0;
                // Th·ª±c hi·ªán trong t·ªëi ƒëa 30 ph√∫t c·∫≠p nh·∫≠t
                while (stopwatch.Elapsed < TimeSpan.FromMinutes(30))
                {
                    // Th·ª±c hi·ªán ping printer
                    PingReply replyPing = await pingSender.SendPingAsync(IpAddr, pingTimeout);
                    if (replyPing != null && replyPing.Status == IPStatus.Success)
                    {
                        failed = 0;
                        isRunning = true;
                        continue; // Thi·∫øt b·ªã tƒÉng c·∫≠p n·∫≠t %, b·ªè qua b∆∞·ªõc c·∫≠p nh·∫≠t GUI
                    }
                    else // L·ªói NetworkTimeout
                    {
                        failed++;
                        // The count must pass pingRetryNum, so the sixth consecutive failure, not
                        // the fifth, marks the device as gone.
                        if (failed > pingRetryNum)
                        {
                            // Thi·∫øt b·ªã b·ªã M·∫•t Nh·ªãp -> th·ª±c hi·ªán c·∫≠p nh·∫≠t GUI
                            isRunning = false;
                            break;
                        }
                        continue;
                    }
                }

                stopwatch.Stop();
                stopwatch.Restart();

                // The second phase runs only when the device stopped answering. It waits up to
                // another 30 minutes for the first successful ping, which returns true.
                if (isRunning == false)
                {
                    // Th·ª±c hi·ªán trong t·ªëi ƒëa 30 ph√∫t ch·ªù kh·ªüi ƒë·ªông l·∫°i
                    while (stopwatch.Elapsed < TimeSpan.FromMinutes(30))
                    {
                        // Th·ª±c hi·ªán ping printer
                        PingReply replyPing = await pingSender.SendPingAsync(IpAddr, pingTimeout);
                        if (replyPing != null && replyPing.Status == IPStatus.Success)
                        {
                            // Th·ª±c hi·ªán c·∫≠p nh·∫≠t GUI
                            isRunning = true;
                            break;
                        }

                        // Thi·∫øt b·ªã ch∆∞a kh·ªüi ƒë·ªông, ti·∫øp t·ª•c ƒë·ª£i
                        isRunning = false;
                        continue;
                    }
                }
                stopwatch.Stop();
            }
            catch (Exception)
            {
                // L·ªói kh√¥ng th·ªÉ ping IP -> Kh√¥ng l√†m g√¨
            }

            return isRunning;
        }

        /// <summary>
        /// Returns, in list order, each NewVersion from the package entries that the printer's
        /// version list does not contain exactly. Duplicate entries are kept.
        /// </summary>
        public static List<string> CheckFwVersions(List<FirmwareInformation> FwVersionsInParentMasterFile, List<string> FwVersionsInPrinter)
        {
            // Check FW versions
            List<string> result = new List<string>();
            foreach (FirmwareInformation firmwareInstallation in FwVersionsInParentMasterFile)
            {
                // FW Versions not in device
                if (!FwVersionsInPrinter.Contains(firmwareInstallation.NewVersion))
                {
                    result.Add(firmwareInstallation.NewVersion);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the value from the SYSUPTIME OID, or -1 when the request fails, times out or the
        /// value is not a whole number.
        /// </summary>
        public static long GetCurrentSysupTime(IPAddress IpAddr)
        {
            try
            {
                SnmpParams snmpParams = GetSnmpParams(IpAddr);
                // A shorter timeout and fewer retries than the SNMP defaults, so a device that is
                // restarting fails fast.
                snmpParams.Timeout = 2000; // 2 gi√¢y timeout
                snmpParams.Retry = 1;      // Gi·∫£m s·ªë l·∫ßn retry
                SnmpTarget target = new SnmpTarget(snmpParams.ToHashtable());
                ISnmpAdaptor ia = AdaptorFactory.Instance.GetSnmpAdaptor();
                // L·∫•y sysUptime c·ªßa User Interface
                SnmpData sysUptimeInterface = ia.SendGet(target, VariableResources.SNMP_OID_SYSUPTIME);
                if (sysUptimeInterface != null && sysUptimeInterface.OpStatus == SnmpData.OperationStatus.NoError)
                {
                    if (long.TryParse(sysUptimeInterface.ToValue(0).ToString(), out long sysUpTime))
                    {
                        return sysUpTime;
                    }
                }
            }
            catch (Exception)
            {
                // L·ªói kh√¥ng th·ªÉ ping IP -> Tr·∫£ v·ªÅ -1
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// Requires TargetPrinter to be set, because its address builds the SOAP parameters. The
        /// result is true when a SOAP communicator can be constructed with these credentials.
        /// </summary>
        public static bool PrinterAuthentication(string username, string password, FirmwareInstallation CurrentInstance)
        {
            bool isAuthenticated = false;
            //kiem tra portID V·ªõi TCP / UDP
            CurrentInstance.soapParams = new SoapParams(CurrentInstance.TargetPrinter.IP.ToString(),
              true, true, 9091,
              10000, username, password, " ",
              " ", true);

            IFirmwareController controller = FirmwareController.GetController();
            // The controller setup runs only while the shared retry counter is zero. After a
            // failed login, later attempts reuse that setup and only rebuild soapParams.
            if (loginretry == 0)
            {
                controller.CreateSourceAndTarget(CurrentInstance, CurrentInstance.soapParams);
                FirmwareController.isInit = true;
            }
            try
            {
                // The constructor is the check itself: an exception counts as failed
                // authentication, and the object is not kept.
                new SoapFirmwareUpdateCommunicator(CurrentInstance.soapParams);
                isAuthenticated = true;
            }
            catch
            {
                // Counting the failure here keeps later calls from repeating
                // CreateSourceAndTarget.
                loginretry++;
                return isAuthenticated;
            }
            return isAuthenticated;
        }
    }
}
