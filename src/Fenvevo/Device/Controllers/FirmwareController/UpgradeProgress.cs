/*
 * An immutable progress message with an optional percentage.
 */
namespace Fenvevo.Device.Controllers.FirmwareController
{
    public class UpgradeProgress
    {
        private readonly string message;
        private readonly int percentage;
 
        /// <summary>
        /// A value of -1 marks a message-only update; the one-argument constructor sets it.
        /// </summary>
        public const int PERCANTAGE_NO_CHANGE = -1;

        public UpgradeProgress( string message, int percentage )
        {
            this.message = message;
            this.percentage = percentage;
        }

        public UpgradeProgress( string message )
        {
            this.message = message;
            this.percentage = PERCANTAGE_NO_CHANGE;
        }

        public string Message
        {
            get { return message; }
        }

        public int Percentage
        {
            get { return percentage; }
        }
    }
}
