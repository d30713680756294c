/*
 * An immutable description of where firmware comes from, with optional credentials.
 */
namespace Fenvevo.Device.Controllers.FirmwareController
{
    public class UpgradeSource
    {
        private readonly string location;
        private readonly string username;
        private readonly string password;

        public UpgradeSource(string location)
        {
            // With this constructor, the username and password stay null.
            this.location = location;
        }

        public UpgradeSource(string location, string username, string password) : this(location)
        {
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// FirmwareSource.Create needs this to be non-null. It picks the HTTP source when the value
        /// starts with http: or https:, and otherwise a local file path.
        /// </summary>
        public string Location
        {
            get { return location; }
        }

        public string Username
        {
            get { return username; }
        }

        public string Password 
        {
            get { return password; }
        }
    }
}
