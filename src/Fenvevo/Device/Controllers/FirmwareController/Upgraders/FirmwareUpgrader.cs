using Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator;
using Fenvevo.Device.Controllers.FirmwareController.HttpServer;
using Fenvevo.Device.Controllers.FirmwareController.HttpsServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FW_Upgrade_Tool.Resources;
using log4net;

namespace Fenvevo.Device.Controllers.FirmwareController.Upgraders {
    /// <summary>
    /// Base for upgraders: picks an implementation for a firmware type, reports progress and
    /// records one result per firmware category.
    /// </summary>
    internal abstract class FirmwareUpgrader {
        #region Members
        protected readonly Firmware firmware;
        protected bool isFinished;
        protected readonly bool isForceIPv4;
        protected readonly ILog log;
        #endregion

        #region abstract methods

        public abstract UpgradeResult Upgrade(UpgradeTarget target);
        public abstract UpgradeResult UpgradeWSDL(UpgradeTarget target);
        public abstract UpgradeResult UpgradePrescribe(UpgradeTarget target);
        #endregion


        /// <summary>
        /// Factory method of FirmwareUpgrader
        /// </summary>
        /// <param name="firmware">The firmware that has target machines for the firmware</param>
        /// <returns>FirmwareUpdater affordable to update the firmware</returns>
        public static FirmwareUpgrader Create(Firmware firmware) {
            return Create(firmware, false);
        }

        /// <summary>
        /// Factory method of FirmwareUpgrader
        /// </summary>
        /// <param name="firmware">The firmware that has target machines for the firmware</param>
        /// <param name="forceIPv4">Should be true to force to use IPv4; Otherwise, false.</param>
        /// <returns>FirmwareUpdater affordable to update the firmware</returns>
        public static FirmwareUpgrader Create(Firmware firmware, bool forceIPv4) {
            // Returns null rather than throwing when there is no firmware or type, so callers must
            // check the result.
            if (firmware == null || firmware.Type == null)
            {
                return null;
            }
            // Only the WSDL and Prescribe types have an upgrader; any other type yields null.
            if (firmware.Type.Equals(Firmware.FIRMWARE_TYPE_WSDL) || firmware.Type.Equals(Firmware.FIRMWARE_TYPE_PRESCRIBE)) {
                return new TelbeliaFirmwareUpgrader(firmware, forceIPv4);
            }

            return null;
        }

        public static FirmwareUpgrader Create(Firmware firmware, string modelName, bool forceIPv4) {
            FirmwareUpgrader upgrader = null;
            // Delegates for a firmware with a type; modelName is not used.
            if (firmware != null && firmware.Type != null) {
                upgrader = FirmwareUpgrader.Create(firmware, forceIPv4);
            }
            return upgrader;
        }
        
        /// <summary>
        /// Start a thread that executes to update the firmware to remote machine.
        /// </summary>
        /// <param name="target">The target to apply the firmware</param>
        public void UpgradeAsync(UpgradeTarget target) {
            // Start Send FW Thread.
            var thread = new Thread(new ParameterizedThreadStart(UpgradeThread));

            // The thread is not a background thread, so an unfinished upgrade keeps the process
            // alive on exit.
            thread.Start(target);
        }

        /// <summary>
        /// The thread invoking from UpgradeAsync.
        /// </summary>
        /// <param name="parameter">UpgradeTarget</param>
        private void UpgradeThread(object parameter) {
            // The worker thread would otherwise get the default UI culture, and resource strings
            // used in log and progress messages would not match the current culture.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

            if (firmware.Type.Equals(Firmware.FIRMWARE_TYPE_WSDL) || firmware.Type.Equals(Firmware.FIRMWARE_TYPE_PRESCRIBE))
            {
                UpgradeWSDL((UpgradeTarget)parameter);
            }
        }

        /// <summary>
        /// Send FW by WebService
        /// </summary>
        public UpgradeResult FwUpgrade(UpgradeTarget Target) {
            if (firmware.Type.Equals(Firmware.FIRMWARE_TYPE_WSDL) || firmware.Type.Equals(Firmware.FIRMWARE_TYPE_PRESCRIBE))
            {
                return UpgradeWSDL(Target);
            }
            else
            {
                return null;
            }
        }

        #region Events
        public event FirmwareController.ProgressEventHandler ProgressReport;
        public event FirmwareController.FinishEventHandler FinishReport;
        #endregion Events

        #region Constructors
        /// <summary>
        /// Initializes new instance of FirmwareUpdater clsss that monitors the printer's execution of update
        /// </summary>
        /// <param name="firmware">The firmware to monitor printer's execution of update.</param>
        protected FirmwareUpgrader(Firmware firmware) {
            this.firmware = firmware;
            this.isForceIPv4 = false;
            this.log = LogManager.GetLogger("fenvevo.log." + this.GetType());
        }

        protected FirmwareUpgrader(Firmware firmware, bool forceIPv4) {
            this.firmware = firmware;
            this.isForceIPv4 = forceIPv4;
            this.log = LogManager.GetLogger("fenvevo.log." + this.GetType());
        }
        #endregion Constructors

        #region Protected Methods
        protected void WriteLog(UpgradeTarget target, string message, int percentage) {
            this.WriteLog(target, message, true, percentage);
        }

        protected void WriteLog(UpgradeTarget target, string message) {
            this.WriteLog(target, message, true, UpgradeProgress.PERCANTAGE_NO_CHANGE);
        }

        protected void WriteLog(UpgradeTarget target, string message, bool raiseEvent) {
            this.WriteLog(target, message, raiseEvent, UpgradeProgress.PERCANTAGE_NO_CHANGE);
        }

        /// <summary>
        /// Always logs; the progress event is raised only when raiseEvent is true. A percentage of
        /// UpgradeProgress.PERCANTAGE_NO_CHANGE means no value.
        /// </summary>
        protected void WriteLog(UpgradeTarget target, string message, bool raiseEvent, int percentage) {
            log.Info(this.GetType().Name + ": " + target.ModelName + "(" + target.Address + "): " + message);

            // report progress asynchronously
            if (raiseEvent && ProgressReport != null) {
                this.ProgressReport(this.firmware, target, new UpgradeProgress(message, percentage));
                  
            }
        }

        protected UpgradeResult Finish(UpgradeTarget target, string message, int resultCode, UpgradeResult.FailureReasonType failureReason = UpgradeResult.FailureReasonType.Unknown) {
            UpgradeResult Result = new UpgradeResult();
            Result.Result = resultCode;
            Result.FailureReason = failureReason;
            Result.Message = message;
            Result.serveragent = target.ServerAgent;
            
            // Category holds names separated by ':'; empty segments are dropped. "A::B" gives keys
            // (address, "A", 0) and (address, "B", 1), all pointing at the same result.
            string[] categories = this.firmware.Category.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
 
            for(int i = 0; i < categories.Length; i++)
            {   
                FirmwareResultKey key = new FirmwareResultKey(target.Address, categories[i], i);
                // The first result for a key wins; a later Finish for the same address and
                // category does not overwrite it.
                if (!firmware.Results.ContainsKey(key))                    
                {
                    this.firmware.Results.Add(key, Result);
                }
            }

            string resultMessage = this.GetType().Name 
                + " " + (resultCode == UpgradeResult.UPGRADE_SUCCESS ? StringResources.Succeeded : StringResources.Failed)
                + StringResources.Reason + message;
            
            // raiseEvent is false here because completion is reported by FinishReport, not
            // ProgressReport.
            this.WriteLog(target, resultMessage, false, 100);

            // The lock and isFinished make FinishReport fire at most once per upgrader instance,
            // even if Finish is reached more than once.
            lock (this) {
                if (this.FinishReport != null && !this.isFinished) {
                    this.FinishReport(this.firmware, target, Result);
                }
                this.isFinished = true;
            }

            return Result;
        }
        #endregion

        #region Protected Members
        protected readonly Dictionary<string, string> preUpgradeVersions = new Dictionary<string, string>();
        #endregion

        #region Classes

        protected class ReceiveTimeoutException : Exception {
            private readonly int received;

            public ReceiveTimeoutException(string message, int received)
            : base(message) {
                this.received = received;
            }

            public int Received {
                get { return this.received; }
            }
        }
        #endregion
    }


}
