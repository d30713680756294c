// Stand-in for the outside library Fenvevo.Core (the printer's SOAP authentication and
// authorization service), which no package registry serves. Each call posts SOAP to Url.
using Fenvevo.Core.Adaptors.Soap;

namespace Fenvevo.Core.Services.Soap.AuthenticationAuthorization
{
    public enum RESULT_CODE_TYPE
    {
        RESULT_CODE_TYPE_OK,
        RESULT_CODE_TYPE_TEMP_ERROR,
        RESULT_CODE_TYPE_ERROR,
    }

    public enum AUTHENTICATION_STATUS_TYPE
    {
        AUTHENTICATION_STATUS_TYPE_NONE,
        AUTHENTICATION_STATUS_TYPE_AUTO,
        AUTHENTICATION_STATUS_TYPE_DIGEST,
    }

    public enum AUTHENTICATION_TYPE
    {
        AUTHENTICATION_TYPE_NORMAL,
        AUTHENTICATION_TYPE_DIGEST,
    }

    public enum ACCESS_LEVEL_TYPE
    {
        ACCESS_LEVEL_TYPE_USER,
        ACCESS_LEVEL_TYPE_ADMIN,
    }

    public class USERTOKEN_ENTRY
    {
        public string token;
    }

    public class USER_INFORMATION_ENTRY
    {
        public ACCESS_LEVEL_TYPE access_level;
    }

    public class get_authentication_statusRequest
    {
    }

    public class get_authentication_statusResponse
    {
        public RESULT_CODE_TYPE result;
        public AUTHENTICATION_STATUS_TYPE authentication_method;
    }

    public class login_systemRequest
    {
        public AUTHENTICATION_TYPE authentication_method;
        public string userid;
        public string password;
    }

    public class login_systemResponse
    {
        public RESULT_CODE_TYPE result;
        public USERTOKEN_ENTRY usertoken;
    }

    public class get_user_informationRequest
    {
        public USERTOKEN_ENTRY usertoken;
    }

    public class get_user_informationResponse
    {
        public RESULT_CODE_TYPE result;
        public USER_INFORMATION_ENTRY user_information;
    }

    public class logout_systemRequest
    {
        public USERTOKEN_ENTRY usertoken;
    }

    public class logout_systemResponse
    {
        public RESULT_CODE_TYPE result;
    }

    public interface IAuthenticationAuthorizationService
    {
        string Url { get; set; }

        /// <summary>Milliseconds.</summary>
        int Timeout { get; set; }

        get_authentication_statusResponse get_authentication_status(get_authentication_statusRequest request);

        login_systemResponse login_system(login_systemRequest request);

        get_user_informationResponse get_user_information(get_user_informationRequest request);

        logout_systemResponse logout_system(logout_systemRequest request);
    }

    /// <summary>
    /// A transport failure throws its WebException.
    /// </summary>
    public class AuthenticationAuthorizationService : IAuthenticationAuthorizationService
    {
        private const string Namespace = "http://www.printvendor.example/ws/km-wsdl/security/authentication_authorization";

        public string Url { get; set; } = "http://127.0.0.1:9090/ws/km-wsdl/security/authentication_authorization";

        public int Timeout { get; set; } = 100000;

        public get_authentication_statusResponse get_authentication_status(get_authentication_statusRequest request)
        {
            return Call<get_authentication_statusResponse>("get_authentication_status", request);
        }

        public login_systemResponse login_system(login_systemRequest request)
        {
            return Call<login_systemResponse>("login_system", request);
        }

        public get_user_informationResponse get_user_information(get_user_informationRequest request)
        {
            return Call<get_user_informationResponse>("get_user_information", request);
        }

        public logout_systemResponse logout_system(logout_systemRequest request)
        {
            return Call<logout_systemResponse>("logout_system", request);
        }

        private T Call<T>(string method, object request)
        {
            return (T)SoapRequest.FromMessage("ns1", method, Namespace, null, request).Send(Url, Timeout, typeof(T));
        }
    }
}
