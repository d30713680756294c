/*
 * Drives firmware upgrades of devices. FirmwareSource.Create chooses a local or HTTP source by the
 * location prefix. The local source either asks the device over SNMP to describe the firmware it
 * needs, or reads and parses a file; the HTTP source throws NotSupportedException for every call.
 * The first of two flows is CreateSourceAndTarget, DetermineDeviceType and SendUpgradeRequest,
 * which must run in that order because each one uses the state the previous one set. The second
 * flow is the Upgrade overloads: each starts UpgradeAsync per target, keeps the upgrader in a
 * dictionary keyed by target, forwards its events and removes it when it finishes.
 */
using System.IO;
using Fenvevo.Device.Controllers.FirmwareController.Upgraders;
using log4net;
using System;
using FW_Upgrade_Tool.Resources;
using Fenvevo.Device.Controllers.FirmwareController.HttpsServer;
using Fenvevo.Core.Adaptors.Soap;
using FW_Upgrade_Tool.Classes;
using System.Collections.Generic;
using System.Net;
using Fenvevo.Core.Adaptors.Snmp;
using Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator;
using static Fenvevo.Device.Controllers.FirmwareController.FirmwareController;
using System.Threading.Tasks;
using System.Threading;

namespace Fenvevo.Device.Controllers.FirmwareController
{
    public class FirmwareController : IFirmwareController
    {

        /// <summary>
        /// A relative path used as the source location. It does not start with http, so Create
        /// picks the local source.
        /// </summary>
        private readonly string dirtarget = "nwdl/";
        private FirmwareInstallation CurrentInstance { get; set; }
        private UpgradeSource Source { get; set; }
        private UpgradeTarget Target { get; set; }
        private Firmware FirmwareToInstall { get; set; }
        /// <summary>
        /// Holds upgraders started by the Upgrade overloads until their finish event. A second
        /// upgrade with an equal target key replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<UpgradeTarget, FirmwareUpgrader> upgraders = new Dictionary<UpgradeTarget, FirmwareUpgrader>();

        public static bool isInit = false;

        /// <summary>
        /// Stores the installation, builds the target from it and a source for dirtarget, then
        /// attaches soapParams to the target.
        /// </summary>
        public void CreateSourceAndTarget(FirmwareInstallation firmwareInstallation, SoapParams soapParams)
        {
            // create target
            CurrentInstance = firmwareInstallation;
            Target = new UpgradeTarget(CurrentInstance);
            // create source
            Source = new UpgradeSource(dirtarget);
            Target.SoapParams = soapParams;

            // check target
            if (Target == null)
            {
                throw new ArgumentNullException("target");
            }
        }

        /// <summary>
        /// Requires CreateSourceAndTarget first; while Source is null, FirmwareSource.Create throws
        /// ArgumentNullException.
        /// </summary>
        public void DetermineDeviceType()
        {
            // obtain firmware
            FirmwareToInstall = FirmwareSource.Create(Source).ObtainFirmware(Target);
        }
        /// <summary>
        /// This method send upgrade request to target device
        /// </summary>
        public async Task<UpgradeResult> SendUpgradeRequest()
        {
            // Unlike Upgrade, this attaches no event handlers and does not store the upgrader.
            // FwUpgrade runs on a thread-pool thread, and its result comes back through the task.
            var upgrader = FirmwareUpgrader.Create(FirmwareToInstall, true);
            return await Task.Run(() =>
            {
                return upgrader.FwUpgrade(Target);
            });
        }
        public static IFirmwareController GetController()
        {
            return new FirmwareController();
        }

        #region InstallandUpdate4Controller
        internal FirmwareController()
        {
        }

      /// <summary>
      /// The upgrader's progress and finish events are raised through this controller's events,
      /// as in the other overloads. UpgradeAsync is not awaited.
      /// </summary>
      public void Upgrade(UpgradeSource source, UpgradeTarget target)
      {
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }
         // The firmware is worked out for this single target.
         var fw = FirmwareSource.Create(source).ObtainFirmware(target);
         var upgrader = FirmwareUpgrader.Create(fw, true);
         upgrader.ProgressReport += new ProgressEventHandler(upgrader_ProgressReport);
         upgrader.FinishReport += new FinishEventHandler(upgrader_FinishReport);
         // The indexer replaces any earlier upgrader for this target instead of throwing.
         upgraders[target] = upgrader;
         upgrader.UpgradeAsync(target);
      }

      public void Upgrade(UpgradeSource source, UpgradeTarget[] targets)
      {
         // The firmware is obtained for targets[0] only and reused for every target. A null or
         // empty array throws here, before the null check in the overload it calls.
         var firmware = FirmwareSource.Create(source).ObtainFirmware(targets[0]);
         Upgrade(firmware, targets);
      }

      public void Upgrade(Firmware firmware, UpgradeTarget[] targets, bool forceIPv4)
        {
         if (targets == null)
         {
            throw new ArgumentNullException("targets");
         }

         // Let's start to handle each target.
         foreach (var target in targets)
         {
            // Create proper FirmwareUpgrader instance
            var upgrader = FirmwareUpgrader.Create(firmware, target.ModelName, forceIPv4);
            // When Create returns null, no upgrader exists for this model. The target then gets an
            // immediate failure report and no dictionary entry.
            if (upgrader != null)
            {
               // subscribe message handler
               upgrader.ProgressReport += new ProgressEventHandler(upgrader_ProgressReport);
               upgrader.FinishReport += new FinishEventHandler(upgrader_FinishReport);
               // add
               upgraders[target] = upgrader;
               // Upgrade firmware of target device
               upgrader.UpgradeAsync(target);
            }
            else
            {
               // Report the error.
               UpgradeResult result = new UpgradeResult();
               // The failure is reported on the calling thread. FinishReport is raised directly
               // because there is no stored upgrader to remove.
               result.Result = UpgradeResult.UPGRADE_FAIL;
               result.Message = StringResources.UnknownError;
               // send message
               if (FinishReport != null) FinishReport(firmware, target, result);
            }
         }
      }

      public void Upgrade(Firmware firmware, UpgradeTarget[] targets)
      {
         // IPv4 is not forced in this overload.
         Upgrade(firmware, targets, false);
      }

      public Firmware GetFirmware(UpgradeSource source)
      {
         // Passes empty version strings. With a local source, the result then depends only on
         // whether the path contains '.bix'.
         return FirmwareSource.Create(source).ObtainFirmware("", "");
      }

      public Firmware GetFirmware(UpgradeSource source, string ElatecBixFirmwareVersion, string ElatecBixApplicationVersion)
      {
         return FirmwareSource.Create(source).ObtainFirmware(ElatecBixFirmwareVersion, ElatecBixApplicationVersion);
      }

        public event FinishEventHandler FinishReport;
        public event ProgressEventHandler ProgressReport;

        /// <summary>
        /// ProgressReport is raised only when a handler is attached.
        /// </summary>
        private void upgrader_ProgressReport(Firmware firmware, UpgradeTarget target, UpgradeProgress progress)
        {
            if (ProgressReport != null) ProgressReport(firmware, target, progress);
        }

        private void upgrader_FinishReport(Firmware firmware, UpgradeTarget target, UpgradeResult result)
        {
            // The upgrader is removed only after the FinishReport handlers have returned.
            if (FinishReport != null) FinishReport(firmware, target, result);
            // remove that upgrader
            upgraders.Remove(target);
        }

        public delegate void ProgressEventHandler( Firmware firmware, UpgradeTarget target, UpgradeProgress message );
        public delegate void FinishEventHandler( Firmware firmware, UpgradeTarget target, UpgradeResult result );
        #endregion
    }

    internal abstract class FirmwareSource
    {
        public abstract Firmware ObtainFirmware(UpgradeTarget target);

        public abstract Firmware ObtainFirmware(string ElatecBixFirmwareVersion, string ElatecBixApplicationVersion);

        public abstract Firmware ObtainFirmwareDetails(Firmware firmwareInfo);

        public static FirmwareSource Create(UpgradeSource source)
        {
            if (source == null) throw new ArgumentNullException("source");

            if (source.Location.StartsWith("http:") || source.Location.StartsWith("https:"))
                return new HttpFirmwareSource(source.Location, source.Username, source.Password);
            else
                return new LocalFirmwareSource(source.Location);
        }
    }

    internal class LocalFirmwareSource : FirmwareSource
    {
        private readonly FileInfo fileInfo;

        internal LocalFirmwareSource(string path)
        {
            fileInfo = new FileInfo(path);
        }

        public override Firmware ObtainFirmware(string ElatecBixFirmwareVersion, string ElatecBixApplicationVersion)
        {
            Firmware firmware = new Firmware();
            //extract bix infor
            if (fileInfo.FullName.Contains(".bix"))
            {
                firmware.Version = "--------------";
                firmware.Category = FirmwareType.CardReader;
                
                firmware.FirmwareFileInfo = fileInfo;
                return firmware;
                
            }
            else{ 
                return firmware;
            }
               
        }

        public override Firmware ObtainFirmware(UpgradeTarget target)
        {
            Firmware fw = new Firmware();
            fw.FirmwareFileInfo=fileInfo;
            // retrieve firmware of the machine using SNMP
            Firmware info = new Firmware();
            // Describes the device rather than the file. Category System and status Ok are fixed.
            // Function, type and protocol come from three SNMP walks on target.Address, which
            // IPAddress.Parse requires to be a literal IP address.
            info.Category = "System";
            info.Status = FirmwareStatus.Ok;
            info.Version = "";
            info.Func = Firmware.FIRMWARE_FUNC_PRINTER;
            info.Protocol = Firmware.FIRMWARE_PRTCL_HTTP;

            SnmpParams param = new SnmpParams(target.Address);

            DeviceCommunicatorFactory.GetDeviceAccessor();

            param.Timeout = 2000; //2s
            param.Retry = 1;
            List<string> funcResults = FirmwareInstallation.SnmpWalk(IPAddress.Parse(target.Address), VariableResources.SNMP_OID_FUNC);
            // Any result from the function walk marks the device as MFP.
            if (funcResults != null && funcResults.Count > 0)
            {
                info.Func = Firmware.FIRMWARE_FUNC_MFP;
            }
            if (info.Func == null)
            {
                info.Func = Firmware.FIRMWARE_FUNC_PRINTER;
            }

            param.Timeout = 2000; //2s
            param.Retry = 1; //try count 2
            List<string> memoryDeviceResults = FirmwareInstallation.SnmpWalk(IPAddress.Parse(target.Address), VariableResources.SNMP_OID_MEMORY_DEVICES);
            // A value of 7 or 10 selects WSDL and stops the loop, while any other value sets
            // Prescribe. For example, ['3','7'] ends as WSDL and ['3'] ends as Prescribe.
            foreach (string item in memoryDeviceResults)
            {
                if (item.Equals("7") || item.Equals("10"))
                {
                    info.Type = Firmware.FIRMWARE_TYPE_WSDL;
                    break;
                }
                else
                {
                    info.Type = Firmware.FIRMWARE_TYPE_PRESCRIBE;
                }
            }
            // An empty walk leaves Type null, so Prescribe is the fallback.
            if (info.Type == null)
            {
                info.Type = Firmware.FIRMWARE_TYPE_PRESCRIBE;
            }

            //Judgment of http(s)
            List<string> protocolResults = FirmwareInstallation.SnmpWalk(IPAddress.Parse(target.Address), VariableResources.SNMP_OID_PROTOCOL);
            // Any result from the protocol walk selects HTTPS; otherwise HTTP stays.
            if (protocolResults != null && protocolResults.Count > 0)
            {
                info.Protocol = Firmware.FIRMWARE_PRTCL_HTTPS;
            }

            if (info != null)
            {
                info.FirmwareFileInfo = fileInfo;
            }

            return info;
        }

        public override Firmware ObtainFirmwareDetails(Firmware firmwareInfo)
        {
            Firmware firmware = new Firmware();

            // A missing file returns FileDoesNotExist without any read.
            if (!fileInfo.Exists)
            {
                firmware.Status = FirmwareStatus.FileDoesNotExist;
                return firmware;
            }

            firmware.FirmwareFileInfo = fileInfo;

            // read all data that avaiable
            byte[] data;
            byte[] buffer = new byte[32768];
            // OpenRead sits outside the try, so an error while opening the file reaches the
            // caller. Only errors during reading become InputStreamError.
            FileStream stream = fileInfo.OpenRead();
            try
            {
                using (MemoryStream last = new MemoryStream())
                {
                    // Reads 32 KB at a time until Read returns 0, so the whole file ends up in
                    // memory.
                    for (int read; (read = stream.Read(buffer, 0, buffer.Length)) > 0; )
                    {
                        last.Write(buffer, 0, read);
                    }
                    data = last.ToArray();
                }
            }
            catch (Exception)
            {
                data = null;
            }
            finally
            {
                stream.Close();
            }

            if (data == null)
            {
                firmware = new Firmware();
                firmware.Status = FirmwareStatus.InputStreamError;
                return firmware;
            }

            // ParseDetails reads firmwareInfo.category, so firmwareInfo must be non-null here.
            firmware = Firmware.ParseDetails(data, fileInfo, firmwareInfo);

            if (firmware != null)
            {
                firmware.FirmwareFileInfo = fileInfo;
            }

            return firmware;
        }
    }

    /// <summary>
    /// Stores the URL and credentials, but every operation throws NotSupportedException with the
    /// URL as its message.
    /// </summary>
    internal class HttpFirmwareSource : FirmwareSource
    {

        private readonly string url;
        private readonly string userName;
        private readonly string password;

        internal HttpFirmwareSource(string url)
        {
            this.url = url;
        }

        internal HttpFirmwareSource(string url, string userName, string password) : this(url)
        {
            this.userName = userName;
            this.password = password;
        }

        public override Firmware ObtainFirmware(string ElatecBixFirmwareVersion, string ElatecBixApplicationVersion)
        {
            throw new NotSupportedException(url);
        }

        public override Firmware ObtainFirmware(UpgradeTarget target)
        {
            throw new NotSupportedException(url);
        }

        public override Firmware ObtainFirmwareDetails(Firmware firmwareInfo)
        {
            throw new NotSupportedException(url);
        }
    }
}
