using FW_Upgrade_Tool.Resources;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Documents;

namespace FW_Upgrade_Tool.Classes
{
    public class NetworkPrinter
    {
        public string Hostname { get; private set; }
        public IPAddress IP { get; private set; }
        public string ProductName { get; private set; }
        public string SerialNumber { get; private set; }
        public string Location { get; private set; }
        public List<FirmwareInstallation.FirmwareInformation> FwToInstall { get; private set; }

        /// <summary>
        /// Get printer informartion via SNMP Get
        /// </summary>
        /// <param name="TargetIp">IP address of the device</param>
        /// <param name="FwListParam">List of FW to install</param>
        /// <param name="skipCompatibleCheck">True if ignore the check for water mark of the FW, false othewise</param>
        public NetworkPrinter(IPAddress TargetIp, List<FirmwareInstallation.FirmwareInformation> FwListParam, bool skipCompatibleCheck = false)
        {
            // Each SnmpGet below can return null, so all four descriptive fields may be null.
            IP = TargetIp;
            Hostname = FirmwareInstallation.SnmpGet(IP, VariableResources.SNMP_OID_HOSTNAME);
            ProductName = FirmwareInstallation.SnmpGet(IP, VariableResources.SNMP_OID_PRODUCT_NAME);
            SerialNumber = FirmwareInstallation.SnmpGet(IP, VariableResources.SNMP_OID_SERIAL_NUMBER);
            Location = FirmwareInstallation.SnmpGet(IP, VariableResources.SNMP_OID_LOCATION);
            FwToInstall = new List<FirmwareInstallation.FirmwareInformation>();
            CheckFwToInstall(FwListParam, skipCompatibleCheck);
        }

        public static string GetDeviceHostname(IPAddress ip)
        {
            try
            {
                // A failed reverse lookup returns an empty string, never null.
                return Dns.GetHostEntry(ip).HostName;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Compare the FW of the printer and the FW in the source file (by the version serial number).
        /// </summary>
        /// <param name="FwList">FW list need to upload.</param>
        /// <param name="skipCompatibleCheck">True if ignore the check for water mark of the FW, false othewise</param>
        private void CheckFwToInstall(List<FirmwareInstallation.FirmwareInformation> FwList, bool skipCompatibleCheck)
        {
            // So sánh phiên bản giữa thiết bị và package update
            // Only add to the queue if the printer doesn't have the same revised firmware
            foreach (FirmwareInstallation.FirmwareInformation firmware in FwList)
            {
                // With skipCompatibleCheck, every compatible module is queued even if the device
                // already has that version or a newer one.
                if (skipCompatibleCheck || !FirmwareInstallation.IsDeviceFirmwareNewer(firmware.NewVersion, firmware.InstalledVersion))
                {
                    FwToInstall.Add(firmware);
                }
            }
        }
    }
}
