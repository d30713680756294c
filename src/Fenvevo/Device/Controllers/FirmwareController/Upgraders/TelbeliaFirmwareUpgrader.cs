/*
 * Upgrades a printer's firmware by serving the decrypted firmware files from a local HTTP/HTTPS
 * agent and having the device download them. UpgradeWSDL starts the agent and checks that it can
 * be reached. It then builds a parent master file listing each firmware with a checksum. Next it
 * either sends a SOAP update request and polls the download status, or writes a TCP command and
 * waits for the device to reboot. Exceptions inside its main try block become UpgradeResult codes
 * and reasons, and each of those paths ends in Finish; Upgrade and UpgradePrescribe are not
 * supported.
 */
using FW_Upgrade_Tool.Classes;
using FW_Upgrade_Tool.Resources;
using Fenvevo.Core.Adaptors.Soap;
using Fenvevo.Core.Proxy;
using FirmwareUpgrade = Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade;
using Fenvevo.Core.Adaptors.Tcp;
using Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator;
using Fenvevo.Device.Controllers.FirmwareController.HttpServer;
using Fenvevo.Device.Controllers.FirmwareController.HttpsServer;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static FW_Upgrade_Tool.Classes.FirmwareInstallation;

namespace Fenvevo.Device.Controllers.FirmwareController.Upgraders
{
    internal sealed class TelbeliaFirmwareUpgrader : FirmwareUpgrader {
        public int PingTimeout = 1000;
        public bool isSnmpAvailable;
        /// <summary>
        /// Name-and-bytes pairs of the decrypted firmware files. UpgradeWSDL copies them from the
        /// source file, the server agent serves them, and CreateParentMasterFile checksums them.
        /// </summary>
        public List<KeyValuePair<string, byte[]>> LocalDecryptedFiles { get; set; }
        /// <summary>
        /// The firmware entries to install on this printer; each entry produces its own block in
        /// the master file.
        /// </summary>
        public List<FirmwareInformation> LocalFwlist { get; set; }

        public TelbeliaFirmwareUpgrader(Firmware firmware) : base(firmware, false)
        {
        }

        public TelbeliaFirmwareUpgrader(Firmware firmware, bool forceIPv4) : base(firmware, forceIPv4)
        {
        }

        /// <summary>
        /// These statics are shared by all instances; CreateParentMasterFile reads currentTarget, so
        /// two upgrades running at once can mix their targets.
        /// </summary>
        public static byte[] parentMasterFileBytes;
        public static UpgradeTarget currentTarget;
        public static int firmwareCount;

        public override UpgradeResult Upgrade(UpgradeTarget target)
        {
            throw new NotSupportedException();
        }

        public override UpgradeResult UpgradePrescribe(UpgradeTarget target)
        {
            throw new NotSupportedException();
        }
        public override UpgradeResult UpgradeWSDL(UpgradeTarget target)
        {
             // Both lists must be set before CreateParentMasterFile runs, because it reads them
             // rather than the target.
             LocalDecryptedFiles = target.FirmwareSourceFile.DecryptedFiles;
             LocalFwlist = target.TargetPrinter.FwToInstall;

            bool Result = true;
            string strErrMsg = string.Empty;

            var FwVersionsFromFile = target.FirmwareSourceFile.FwVersionsFromFile;
            List<string> fwFileNameList = new List<string>();

            foreach (var item in FwVersionsFromFile)
            {
                fwFileNameList.Add(item.Value);
            }
           
            firmwareCount = FwVersionsFromFile.Count;


            // The HTTP agent is used only to find the local IP address that faces the printer. The
            // HTTPS agent serves the files and is stored on the target so that Finish can put it
            // in the result.
            var server = HttpServerAgentFactory.GetHttpServerAgent();
            var serverAgent = HttpsServerAgentFactory.GetHttpsServerAgent();
            target.ServerAgent = serverAgent;
            // CreateParentMasterFile reads the master file name through currentTarget, so this
            // assignment must happen before that call.
            currentTarget = target;
            var communicator = DeviceCommunicatorFactory.GetDeviceAccessor();

            try
            {
                // IPAddress.Parse throws FormatException for a host name or malformed text. The
                // outer catch turns that into a failed result with UnknownErr.
                IPAddress printerAddress = IPAddress.Parse(target.Address);
                target.HttpsServerBindingParams.Address = server.GetServerIPAdress(printerAddress).ToString();
                // DeviceType and Method both start as the firmware type. Only Method can change
                // later, and setting it to PRESCRIBE selects the TCP path.
                FW_Upgrade_Tool.UpgradeParameters updateParams = new FW_Upgrade_Tool.UpgradeParameters
                {
                    Address = target.HttpsServerBindingParams.Address,
                    PortNumber = target.HttpsServerBindingParams.Port,
                    Path = "nwdl/",
                    MasterFileName = target.FirmwareSourceFile.ParentMasterFileName,
                    DeviceType = firmware.Type,
                    Method = firmware.Type
                };

                // Start HTTP server
                try
                {
                    serverAgent.StartServer(target.HttpsServerBindingParams.Port, "nwdl/", LocalDecryptedFiles);
                    WriteLog(target, $"HTTP/HTTPS server is started as {target.HttpsServerBindingParams.Address}:{target.HttpsServerBindingParams.Port}");
                    // Confirms that the started server can be reached at the chosen address and
                    // port. If not, the UnauthorizedAccessException below is reported as
                    // ServerAccessDenied.
                    if (!serverAgent.CanAccess(target.HttpsServerBindingParams))
                    {
                        throw new UnauthorizedAccessException();
                    }
                    parentMasterFileBytes = CreateParentMasterFile();
                    WriteLog(target, "Parent Master File is generated: " + target.FirmwareSourceFile.ParentMasterFileName);
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Each server setup failure gets its own FailureReasonType: ServerAccessDenied
                    // for access, Unknown for a server error and BuildServerFailed for a socket
                    // error.
                    serverAgent.StopServer();
                    WriteLog(target, StringResources.UpgradeFailed + StringResources.Reason + ex.Message);
                    return this.Finish(target, StringResources.UnknownErr, UpgradeResult.UPGRADE_FAIL, UpgradeResult.FailureReasonType.ServerAccessDenied);
                }
                catch (HttpServerException ex)
                {
                    WriteLog(target, StringResources.UpgradeFailed + StringResources.Reason + ex.Message);
                    return this.Finish(target, StringResources.UnknownErr, UpgradeResult.UPGRADE_FAIL, UpgradeResult.FailureReasonType.Unknown);
                }
                catch (SocketException ex)
                {
                    serverAgent.StopServer();
                    WriteLog(target, StringResources.UpgradeFailed + StringResources.Reason + ex.Message);
                    return this.Finish(target, StringResources.UnknownErr, UpgradeResult.UPGRADE_FAIL, UpgradeResult.FailureReasonType.BuildServerFailed);
                }
                var soapComm = new SoapFirmwareUpdateCommunicator(target.SoapParams);
                    // A device that does not report support for the SOAP update request gets the
                    // TCP command instead. For example, WSDL firmware with IsSupported false sets
                    // Method to PRESCRIBE and skips SendUpgradeCommand.
                    if (!soapComm.IsSupported(updateParams))
                    {
                        updateParams.Method = Firmware.FIRMWARE_TYPE_PRESCRIBE;
                    }
                    if (updateParams.Method == Firmware.FIRMWARE_TYPE_WSDL)
                    {
                        Result = SendUpgradeCommand(target, communicator, updateParams, ref strErrMsg);

                        if (!Result && updateParams.DeviceType == Firmware.FIRMWARE_TYPE_PRESCRIBE)
                        {
                            updateParams.Method = Firmware.FIRMWARE_TYPE_PRESCRIBE;
                        }
                    }
                    // PRESCRIBE firmware always reaches this branch when no exception occurs,
                    // because its Method starts as PRESCRIBE.
                    if (updateParams.Method == Firmware.FIRMWARE_TYPE_PRESCRIBE)
                    {
                        Result = SendUpgradeCommandTCP(target, communicator, updateParams, ref strErrMsg);
                    }
            }
            catch (Exception ex)
            {
                // Any exception after server setup stops the server and clears
                // FirmwareController.isInit before the failure is recorded.
                serverAgent.StopServer();
                FirmwareController.isInit = false;
                // Matched by exact text, so this must stay identical to the message thrown after a
                // TaskCanceledException in both send methods.
                if (ex.Message.Equals("30Mins Timeout"))
                {
                    return this.Finish(target, ex.Message, UpgradeResult.UPGRADE_FAIL);
                }
                else
                {
                    // An inner WebException with a BadRequest status is reported as
                    // AuthenticationFailed. A message of exactly "FW Install Fail" gets the
                    // AuthenticationError text, and anything else gets UnknownErr.
                    WebException incomingWebException = ex.InnerException as WebException;
                    if (incomingWebException != null && incomingWebException.Response.GetHttpStatusCode() == HttpStatusCode.BadRequest)
                    {
                        return this.Finish(target, ex.Message, UpgradeResult.UPGRADE_FAIL, UpgradeResult.FailureReasonType.AuthenticationFailed);
                    }
                    else
                    {
                        return this.Finish(target, ex.Message.Equals("FW Install Fail") ? StringResources.AuthenticationError : StringResources.UnknownErr, UpgradeResult.UPGRADE_FAIL);
                    }
                }
            }

            if (!Result)
            {
                // A false result with no message, such as a non-OK SOAP update response, is
                // reported as UnknownErr.
                if (strErrMsg.Length == 0)
                {
                    strErrMsg = StringResources.UnknownErr;
                }

                // Stops the HTTPS agent that served the files.
                serverAgent.StopServer();
                FirmwareController.isInit = false;

                return this.Finish(target, strErrMsg, UpgradeResult.UPGRADE_FAIL);
            }
            
            // StopServer is not called on success. The agent stays reachable through the result
            // because Finish copies target.ServerAgent into it.
            FirmwareController.isInit = false;
            return this.Finish(target, string.Empty, UpgradeResult.UPGRADE_SUCCESS);
        }     
        /// <summary>
        /// Returns false for a non-OK update request or download status, leaving strErrMsg empty
        /// except for NOT_ENOUGHSPACE. Returns true once the device is ready or has rebooted.
        /// </summary>
        private bool SendUpgradeCommand(UpgradeTarget target, IDeviceCommunicator communicator, FW_Upgrade_Tool.UpgradeParameters firmwareUpdateParams, ref string strErrMsg)
        {
            var soapComm = new SoapFirmwareUpdateCommunicator(target.SoapParams);
            FirmwareUpdateResult result = soapComm.SendUpdateRequest(firmwareUpdateParams);
            if (result.Result != FirmwareUpgrade.RESULT_CODE_TYPE.RESULT_CODE_TYPE_OK)
            {
                WriteLog(target, $"Failed to request update by WSDL: {result.Result}");
                return false;
            }
            // For WSDL firmware the device reports its preparation through CheckDownloadStatus.
            // Any other type is waited on through WaitReboot instead.
            if (firmwareUpdateParams.DeviceType == Firmware.FIRMWARE_TYPE_WSDL)
            {
                int iter = 0;
                // Polls once a second with no cap on iterations. The loop ends only on
                // STATUS_TYPE_READY, on a non-OK result, or on an exception from the call.
                while (true)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    WriteLog(target, $"Waiting device completes preparation...{iter.ToString()} iteration", false);
                    DownloadStatusResult downloadstatus = soapComm.CheckDownloadStatus(result.Id);
                    if (downloadstatus.Result != FirmwareUpgrade.RESULT_CODE_TYPE.RESULT_CODE_TYPE_OK)
                    {
                        WriteLog(target, $"Skipping to check download status. Download result {downloadstatus.Result.ToString()}", false);
                        if (downloadstatus.Result == FirmwareUpgrade.RESULT_CODE_TYPE.RESULT_CODE_TYPE_NOT_ENOUGHSPACE)
                        {
                            strErrMsg = StringResources.StoringFirmwareErrorOnDevice;
                        }
                        return false;
                    }
                    if (downloadstatus.Status == FirmwareUpgrade.STATUS_TYPE.STATUS_TYPE_READY)
                    {
                        WriteLog(target, $"Preparation is completed successfuly. Download result {downloadstatus.Result.ToString()}", false);
                        break; // Download Status - Download Finish
                    }

                    ++iter;
                }
            }
            else
            {
                
                try
                {
                    // A TaskCanceledException from WaitReboot is rethrown with the "30Mins
                    // Timeout" message that UpgradeWSDL matches.
                    communicator.WaitReboot(target.Address);
                }
                catch (TaskCanceledException)
                {
                    WriteLog(target, "Timeout waiting reboot the device");
                    throw new Exception("30Mins Timeout");
                }
            }
            return true;
        }
        

        /// <summary>
        /// Builds a command naming the server address, port, path and master file, writes it over
        /// TCP, then waits for the reboot. It either returns true or throws; it never returns
        /// false.
        /// </summary>
        private bool SendUpgradeCommandTCP(UpgradeTarget target, IDeviceCommunicator communicator, FW_Upgrade_Tool.UpgradeParameters firmwareUpdateParams, ref string strErrMsg)
        {
            string strCommand = null;
            if (firmwareUpdateParams.UseSsl)
                strCommand = string.Format("!R! KCFG \"UPDT\", \"network\",\"mix\",\"{0}:{1}\",\"{2}\",\"{3}\";EXIT;", firmwareUpdateParams.Address, firmwareUpdateParams.PortNumber, firmwareUpdateParams.Path, firmwareUpdateParams.MasterFileName);
            else
                strCommand = string.Format("!R! KCFG \"UPDT\", \"network\",\"mix\",\"{0}:{1}\",\"{2}\",\"{3}\";EXIT;", firmwareUpdateParams.Address, firmwareUpdateParams.PortNumber, firmwareUpdateParams.Path, firmwareUpdateParams.MasterFileName);

            TcpParams Tcpsettings = target.TcpParams;
            // The timeout of 15000 is set on the target's TcpParams before the write. TcpWriteData
            // exceptions are not caught here and reach UpgradeWSDL's outer catch.
            Tcpsettings.Timeout = 15000;
            communicator.TcpWriteData(Tcpsettings, strCommand);
            try
            {
                communicator.WaitReboot(target.Address);
            }
            catch (TaskCanceledException)
            {
                WriteLog(target, "Timeout waiting reboot the device");
                throw new Exception("30Mins Timeout");
            }
            
            return true;
        }
        /// <summary>
        /// Builds the text master file in order: a version line, then a THIS line with the parent
        /// master file name, plus an extra field for MFP firmware. After that come two lines per
        /// firmware entry giving its type, file name, checksum and new version.
        /// </summary>
        private byte[] CreateParentMasterFile()
        {
            string masterFile = "VER\t1.0\n";
            
            masterFile += string.Format("THIS\t{0}\tP", currentTarget.FirmwareSourceFile.ParentMasterFileName);

            if (this.firmware.Func == Firmware.FIRMWARE_FUNC_MFP)
            {
                masterFile += "\txxxx";
            }
            masterFile += "\n";
            foreach (FirmwareInformation fw in LocalFwlist)
            {
                int checksum = 0;
                // Every decrypted file whose name equals fw.Name feeds the same running checksum.
                // An entry with no matching file gets 0.
                foreach (var file in LocalDecryptedFiles)
                {
                   if (file.Key.Equals(fw.Name))
                   {
                       foreach (byte dataByte in file.Value)
                       {
                           // 16-bit rotate right then add each byte, masked to 16 bits. From
                           // checksum = 1, byte 2: rotate gives 0x8000, plus 2 gives 0x8002 (32770).
                           checksum = (checksum >> 1) + ((checksum & 1) << 15);
                           checksum += (0xff & dataByte);
                           checksum &= 0xffff;
                       }
                   }
               }
               
               // The checksum is at most 65535 and is padded to five digits, so a value of 42 is
               // written as 00042.
               masterFile += fw.FwType + "\t" + fw.Name + "\tP" + "\t" + checksum.ToString("00000") + "\n";
               masterFile += "VER_" + fw.FwType + "\t" + fw.NewVersion + "\n";
            }

            // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on .NET
            // Core, so non-ASCII names encode differently depending on the runtime.
            return Encoding.Default.GetBytes(masterFile);
        }    
    }
}
