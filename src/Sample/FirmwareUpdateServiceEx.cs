namespace Sample
{
    using System.Xml.Serialization;

    /// <summary>
    /// Extends FirmwareUpdateService with start_firmware_update_ex, which builds the
    /// start_firmware_update SOAP request by hand. Each parameter goes into the extension namespace
    /// under the "ns1" prefix, and the request carries the token from UserToken. Host, port, path
    /// and master file name come from the given request. The protocol is always HTTPS, whatever the
    /// request holds. The reply from Invoke is cast to start_firmware_updateResponse before it is
    /// returned.
    /// </summary>
    public class FirmwareUpdateServiceEx : Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade.FirmwareUpdateService
    {
        /// <summary>
        /// The one element prefix used for the operation and for every parameter.
        /// </summary>
        const string prefix = "ns1";

        public FirmwareUpdateServiceEx()
        {
        }

        public Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade.start_firmware_updateResponse start_firmware_update_ex(Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade.start_firmware_updateRequest start_firmware_updateRequest)
        {
            Fenvevo.Core.Adaptors.Soap.SoapRequest request = new Fenvevo.Core.Adaptors.Soap.SoapRequest(prefix,
                                                                                                  "start_firmware_update",
                                                                                                  "http://www.printvendor.example/ws/km-wsdl/extension/firmware_update",
                                                                                                  UserToken.token);

            request.addParam(prefix,
                             "http://www.printvendor.example/ws/km-wsdl/extension/firmware_update",
                             "host_information",
                             start_firmware_updateRequest.host_information);
            request.addParam(prefix,
                             "http://www.printvendor.example/ws/km-wsdl/extension/firmware_update",
                             "port_number",
                             start_firmware_updateRequest.port_number);
            request.addParam(prefix,
                             "http://www.printvendor.example/ws/km-wsdl/extension/firmware_update",
                             "path",
                             start_firmware_updateRequest.path);
            request.addParam(prefix,
                             "http://www.printvendor.example/ws/km-wsdl/extension/firmware_update",
                             "master_file_name",
                             start_firmware_updateRequest.master_file_name);
            // The caller's protocol value is ignored; HTTPS is always sent.
            request.addParam(prefix,
                             "http://www.printvendor.example/ws/km-wsdl/extension/firmware_update",
                             "protocol",
                             Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade.PROTOCOL_TYPE.fwupdate_protocol_type_https);
            // protocolSpecified goes out as a parameter of its own, set to true, beside protocol.
            request.addParam(prefix,
                             "http://www.printvendor.example/ws/km-wsdl/extension/firmware_update",
                             "protocolSpecified",
                             true);

            // Invoke is given the response type so it can build the reply as that type.
            object result = Invoke(request, typeof(Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade.start_firmware_updateResponse));

            // A plain cast, so a reply of another type throws InvalidCastException, while a null
            // reply is returned as null.
            return (Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade.start_firmware_updateResponse)result;
        }
    }
}
