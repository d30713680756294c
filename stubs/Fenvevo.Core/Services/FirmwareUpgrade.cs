// Stand-in for the outside library Fenvevo.Core (the printer's SOAP firmware update service),
// which no package registry serves. Each call posts SOAP to Url with the user token in its header.
using System;
using System.Net;
using System.Xml.Serialization;
using Fenvevo.Core.Adaptors.Soap;
using Fenvevo.Core.Services.Soap.AuthenticationAuthorization;

namespace Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade
{
    public enum RESULT_CODE_TYPE
    {
        RESULT_CODE_TYPE_OK,
        RESULT_CODE_TYPE_NOT_ENOUGHSPACE,
        RESULT_CODE_TYPE_ERROR,
        CALL_INTERNAL_ERROR,
    }

    public enum STATUS_TYPE
    {
        STATUS_TYPE_PREPARING,
        STATUS_TYPE_READY,
    }

    public enum PROTOCOL_TYPE
    {
        fwupdate_protocol_type_https,
    }

    public class IPV4_ADDRESS_TYPE
    {
        [XmlText]
        public string Value;
    }

    public class HOST_INFORMATION_ENTRY
    {
        public IPV4_ADDRESS_TYPE ipv4_address;
    }

    public class get_service_informationRequest
    {
    }

    public class get_service_informationResponse
    {
        public RESULT_CODE_TYPE result;
    }

    public class get_download_statusRequest
    {
        public int id;
    }

    public class get_download_statusResponse
    {
        public RESULT_CODE_TYPE result;
        public STATUS_TYPE status;
    }

    public class start_firmware_updateRequest
    {
        public HOST_INFORMATION_ENTRY host_information;
        public int port_number;
        public string path;
        public string master_file_name;
    }

    public class start_firmware_updateResponse
    {
        public RESULT_CODE_TYPE result;
        public int id;
    }

    public interface IFirmwareUpdateService
    {
        string Url { get; set; }

        /// <summary>Milliseconds.</summary>
        int Timeout { get; set; }

        USERTOKEN_ENTRY UserToken { get; set; }

        get_service_informationResponse get_service_information(get_service_informationRequest request);

        get_download_statusResponse get_download_status(get_download_statusRequest request);
    }

    /// <summary>
    /// The operations throw a transport failure's WebException; Invoke wraps it.
    /// </summary>
    public class FirmwareUpdateService : IFirmwareUpdateService
    {
        private const string Namespace = "http://www.printvendor.example/ws/km-wsdl/extension/firmware_update";

        public string Url { get; set; } = "http://127.0.0.1:9090/ws/km-wsdl/extension/firmware_update";

        public int Timeout { get; set; } = 100000;

        public USERTOKEN_ENTRY UserToken { get; set; }

        public get_service_informationResponse get_service_information(get_service_informationRequest request)
        {
            return Call<get_service_informationResponse>("get_service_information", request);
        }

        public get_download_statusResponse get_download_status(get_download_statusRequest request)
        {
            return Call<get_download_statusResponse>("get_download_status", request);
        }

        /// <summary>
        /// Sends a request built by hand; a transport failure is thrown wrapped, with the
        /// WebException as InnerException.
        /// </summary>
        protected object Invoke(SoapRequest request, Type responseType)
        {
            try
            {
                return request.Send(Url, Timeout, responseType);
            }
            catch (WebException exception)
            {
                throw new InvalidOperationException(exception.Message, exception);
            }
        }

        private T Call<T>(string method, object request)
        {
            return (T)SoapRequest.FromMessage("ns1", method, Namespace, UserToken?.token, request).Send(Url, Timeout, typeof(T));
        }
    }
}
