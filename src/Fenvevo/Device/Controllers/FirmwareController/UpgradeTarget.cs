/*
 * Holds the connection settings for one printer being upgraded: its address, SNMP, TCP, SOAP and
 * HTTPS-server parameters, the firmware file and the target printer. The constructor takes all of
 * these from a FirmwareInstallation. While an upgrade runs, the upgrader fills in
 * HttpsServerBindingParams.Address and ServerAgent, and Finish copies ServerAgent into the result.
 */
using FW_Upgrade_Tool.Classes;
using Fenvevo.Core.Adaptors.Snmp;
using Fenvevo.Core.Adaptors.Soap;
using Fenvevo.Core.Adaptors.Tcp;
using Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator;
using Fenvevo.Device.Controllers.FirmwareController.HttpServer;
using Fenvevo.Device.Controllers.FirmwareController.HttpsServer;

namespace Fenvevo.Device.Controllers.FirmwareController {
    public class UpgradeTarget {
        private int retries = 5;
        private string address;
        private SnmpParams snmpParams;
        private TcpParams tcpParams;
        private SoapParams soapParams;
        private HttpsServerBindingParams httpsServerBindingParams;
        private string modelName;

        /// <summary>
        /// Initialize the Target Printer with sets of Upgrade parameters
        /// </summary>
        public UpgradeTarget(FirmwareInstallation CurrentInstance) {
            // Address is the printer IP as text, and the TCP and SOAP parameters are built from
            // it. The SNMP settings come from FirmwareInstallation.GetSnmpParams instead.
            this.address = CurrentInstance.TargetPrinter.IP.ToString();
            this.snmpParams = FirmwareInstallation.GetSnmpParams(CurrentInstance.TargetPrinter.IP);
            this.tcpParams = new TcpParams(this.address);
            this.soapParams = new SoapParams(this.address);
            // Port is the SV011 setting when present, otherwise 443. This binding's Address is
            // left for the upgrader, which sets it to the local address that faces the printer.
            this.httpsServerBindingParams = new HttpsServerBindingParams() {
                Port = CurrentInstance.CurrentSettings.SV011 ?? 443
            };

            this.FirmwareSourceFile = CurrentInstance.FirmwareSourceFile;
            this.TargetPrinter = CurrentInstance.TargetPrinter;
        }


        /// <summary>
        /// Address of Printer to be Updated
        /// </summary>
        public string Address {
            get { return this.address; }
            // Pushes the new value into whichever SNMP, TCP and SOAP parameter objects are
            // currently held. It does not touch HttpsServerBindingParams, whose Address is the
            // local server's, not the printer's.
            set {
                this.address = value;
                this.snmpParams.Address = this.address;
                this.tcpParams.Address = this.address;
                this.soapParams.Address = this.address;
            }
        }

        /// <summary>
        /// Number of Retries to be performed in case of transmission error.
        /// </summary>
        public int Retries {
            get { return this.retries; }
            set { this.retries = value; }
        }

        public TcpParams TcpParams
        {
            get { return this.tcpParams; }
            set { this.tcpParams = value; }
        }

        public SnmpParams SnmpParams
        {
            get { return this.snmpParams; }
            set { this.snmpParams = value; }
        }

        public SoapParams SoapParams
        {
            get { return this.soapParams; }
            set { this.soapParams = value; }
        }

        public HttpsServerBindingParams HttpsServerBindingParams
        {
            get { return this.httpsServerBindingParams; }
            set { this.httpsServerBindingParams = value; }
        }

        /// <summary>
        /// The constructor does not set this, so it is null until assigned. WriteLog prints it in
        /// front of the address.
        /// </summary>
        public string ModelName 
        {
            get { return this.modelName; }
            set { this.modelName = value; }
        }


        public FirmwareFile FirmwareSourceFile { get; set; }

        public NetworkPrinter TargetPrinter {get;set; }

        public IHttpsServerAgent ServerAgent{get;set;}
    }
}
