namespace FW_Upgrade_Tool
{
    using Fenvevo.Device.Controllers.FirmwareController;

    /// <summary>
    /// Holds what the printer needs to fetch the firmware: host, port, path and master file name,
    /// plus transport and type.
    /// </summary>
    public class UpgradeParameters
    {
        private string _address;
        private int _portNumber;
        private string _path;
        private string _masterFileName;
        private bool _useSsl;
        private string _deviceType;
        private string _method;

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public int PortNumber
        {
            get { return _portNumber; }
            set { _portNumber = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string MasterFileName
        {
            get { return _masterFileName; }
            set { _masterFileName = value; }
        }

        public bool UseSsl
        {
            get { return _useSsl; }
            set { _useSsl = value; }
        }

        public string DeviceType
        {
            get { return _deviceType;}
            set { _deviceType = value;}
        }

        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }

        /// <summary>
        /// Defaults point at the local host on port 443 over SSL, matching the HTTPS fetch the
        /// printer is asked to make.
        /// </summary>
        public UpgradeParameters()
        {
            _address = @"127.0.0.1";
            _portNumber = 443;
            // Relative path with a trailing slash; the master file name is expected to be appended
            // under it.
            _path = @"nwdl/";
            _masterFileName = @"DL_NWDL.XXX";
            _useSsl = true;
            // Device type and method both start as the WSDL firmware type, i.e. the web-service
            // route.
            _deviceType = Firmware.FIRMWARE_TYPE_WSDL;
            _method = Firmware.FIRMWARE_TYPE_WSDL;
        }
    }
}
