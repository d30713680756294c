/*
 * The outcome of one upgrade: a numeric result, a failure reason, a message, the device version
 * and an HTTPS server agent.
 */
using Fenvevo.Device.Controllers.FirmwareController.HttpsServer;

namespace Fenvevo.Device.Controllers.FirmwareController
{
    public class UpgradeResult
    {
        public const int UPGRADE_SUCCESS = 0;
        public const int UPGRADE_FAIL = 1;

        /// <summary>
        /// Defaults to 0, which equals UPGRADE_SUCCESS, so a new result reads as success until
        /// Result is set.
        /// </summary>
        private int result;
        private FailureReasonType failureReason;
        private string message;
        private string deviceVersion;

        public int Result
        {
            get { return result; }
            set { result = value; }
        }

        public FailureReasonType FailureReason
        {
            get { return failureReason; }
            set { failureReason = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public string DeviceVersion
        {
            get { return deviceVersion; }
            set { deviceVersion = value; }
        }

        public override string ToString()
        {
            // Any value other than UPGRADE_SUCCESS prints FAILED.
            return (result == UPGRADE_SUCCESS ? "SUCCESS" : "FAILED") + " Message: " + message;
        }

        public enum FailureReasonType
        {
            /// <summary>
            /// As the first member, Unknown is the value of a FailureReason that was never set.
            /// </summary>
            Unknown,
            ServerAccessDenied,
            AuthenticationFailed,
            BuildServerFailed,
        }

        public IHttpsServerAgent serveragent { get; set; }
    }
}
