/*
 * Logs in to the device's SOAP authentication service, checks that the account has administrator
 * access, and keeps the returned user token in UserToken for later calls. LogoutSystem ends that
 * session when given the token. The constructor builds one service proxy from SoapParams, and
 * LoginSystem uses it. LogoutSystem builds a fresh proxy on each call. LoginSystem reports failure
 * only by throwing an Exception whose message is one of the result constants.
 */
using Fenvevo.Core.Adaptors.Soap;
using System;
using Fenvevo.Core.Services.Soap.AuthenticationAuthorization;
using log4net;
using System.Net;
using Fenvevo.Core.Proxy;
using KMWSDL.PasswordEncrypt;

namespace Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator
{
    public sealed class SoapAuthenticationAuthorizationCommunicator {
        private static readonly ILog Log = LogManager.GetLogger("fenvevo.log");

        /// <summary>
        /// These are used as Exception.Message text, so the kind of failure is told apart by
        /// comparing the message string.
        /// </summary>
        internal const string RESULT_UNEXPECTED = "exc_unexpected";
        internal const string RESULT_AUTH_FAILED = "auth_fail";
        internal const string RESULT_TIMEOUT = "exc_timeout";


        private readonly SoapParams _soapParams;

        /// <summary>
        /// Stays null until login_system answers OK. It is assigned before the user information and
        /// access level checks, so it stays set if those checks then throw.
        /// </summary>
        private USERTOKEN_ENTRY _userToken;

        private readonly IAuthenticationAuthorizationService _authenticationAuthorizationService;

        public USERTOKEN_ENTRY UserToken {
            get { return _userToken; }
            private set { _userToken = value; }
        }

        public SoapAuthenticationAuthorizationCommunicator(SoapParams soapParams) {
            _soapParams = soapParams;
            _authenticationAuthorizationService = CreateAuthenticationAuthorizationService(soapParams);
        }

        /// <summary>
        /// Swaps the fixed host-and-port prefix of the proxy's default URL for soapParams.Uri and
        /// keeps the rest of the path. It also applies SoapTimeout to calls made through this
        /// proxy.
        /// </summary>
        private static IAuthenticationAuthorizationService CreateAuthenticationAuthorizationService(SoapParams soapParams) {
            IAuthenticationAuthorizationService authenticationAuthorizationService = new AuthenticationAuthorizationService();
            authenticationAuthorizationService.Url = authenticationAuthorizationService.Url.Replace("http://127.0.0.1:9090", soapParams.Uri);
            authenticationAuthorizationService.Timeout = soapParams.SoapTimeout;
            
            return authenticationAuthorizationService;
        }

        public void LoginSystem() {
            try
            {
                login_systemRequest request = new login_systemRequest();
                get_authentication_statusRequest authenticationStatusRequest = new get_authentication_statusRequest();
                get_user_informationRequest userInformationRequest = new get_user_informationRequest();

                var authenticationStatus = _authenticationAuthorizationService.get_authentication_status(authenticationStatusRequest);
                // A TEMP_ERROR result is retried up to 10 more times, 5 seconds apart, and this
                // blocks the calling thread. At worst that is 11 calls and 50 seconds of sleep
                // before the result is judged.
                int retryLimit = 10;
                while ((authenticationStatus.result == RESULT_CODE_TYPE.RESULT_CODE_TYPE_TEMP_ERROR) && retryLimit > 0)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
                    authenticationStatus = _authenticationAuthorizationService.get_authentication_status(authenticationStatusRequest);
                    retryLimit--;
                }
                if (authenticationStatus.result != RESULT_CODE_TYPE.RESULT_CODE_TYPE_OK)
                {
                    throw new Exception(RESULT_UNEXPECTED);
                }
                // Only Digest mode follows the method the device reports. Any other mode sends
                // NONE, which SoapConverterHelper maps to NORMAL.
                if (_soapParams.AuthenticationMode == SoapParams.AuthenticationModeValues.Digest)
                {
                    request.authentication_method = SoapConverterHelper.ToAuthenticationType(authenticationStatus.authentication_method);
                }
                else
                {
                    request.authentication_method = SoapConverterHelper.ToAuthenticationType(AUTHENTICATION_STATUS_TYPE.AUTHENTICATION_STATUS_TYPE_NONE);
                }
                request.userid = _soapParams.User;
                // The password is sent as the string PasswordEncrypt derives from the user id and
                // the password, not as the raw SoapParams value.
                request.password = new KMWSDL.PasswordEncrypt.PasswordEncrypt().getPasswordString(_soapParams.User, _soapParams.Password);

                var response = _authenticationAuthorizationService.login_system(request);
                retryLimit = 10;
                while ((response.result == RESULT_CODE_TYPE.RESULT_CODE_TYPE_TEMP_ERROR) && retryLimit > 0)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
                    response = _authenticationAuthorizationService.login_system(request);
                    retryLimit--;
                }
                if (response.result != RESULT_CODE_TYPE.RESULT_CODE_TYPE_OK)
                {
                    throw new Exception(RESULT_AUTH_FAILED);
                }
                _userToken = response.usertoken;

                userInformationRequest.usertoken = _userToken;
                var userInformation = _authenticationAuthorizationService.get_user_information(userInformationRequest);
                if (userInformation.result != RESULT_CODE_TYPE.RESULT_CODE_TYPE_OK)
                {
                    throw new Exception(RESULT_UNEXPECTED);
                }
                if (userInformation.user_information.access_level != ACCESS_LEVEL_TYPE.ACCESS_LEVEL_TYPE_ADMIN)
                {
                    throw new Exception(RESULT_AUTH_FAILED);
                }
            }
            catch (Exception ex) {
                // Every exception from the try block is rethrown with a new message, including the
                // RESULT_UNEXPECTED ones thrown above. A WebException with Timeout or
                // ConnectFailure status becomes RESULT_TIMEOUT, and anything else becomes
                // RESULT_AUTH_FAILED. So RESULT_UNEXPECTED never leaves this method, and the
                // original exception appears only in the log.
                Log.Error("SoapAuthenticationAuthorizationCommunicator.LoginSystem(): Exeption caught:", ex);
                WebException webEx = ex as WebException;
                if (webEx != null)
                {
                    if (webEx.Status == WebExceptionStatus.Timeout || webEx.Status == WebExceptionStatus.ConnectFailure)
                    {
                        throw new Exception(RESULT_TIMEOUT);
                    }
                }
                throw new Exception(RESULT_AUTH_FAILED);
            }
            Log.Debug("SoapAuthenticationAuthorizationCommunicator.LoginSystem(): Finished");
        }

        /// <summary>
        /// Does nothing for a null token. Any failure from the logout call is logged and swallowed,
        /// and the response is not checked.
        /// </summary>
        public void LogoutSystem(USERTOKEN_ENTRY userToken) {
            Log.Debug("SoapAuthenticationAuthorizationCommunicator.LogoutSystem(): Started");

            try {
                if (userToken != null) {
                    IAuthenticationAuthorizationService authenticationAuthorizationService = CreateAuthenticationAuthorizationService(_soapParams);

                    logout_systemRequest request = new logout_systemRequest();
                    request.usertoken = userToken;
                    authenticationAuthorizationService.logout_system(request);
                }
            }
            catch (Exception ex) {
                Log.Error("SoapAuthenticationAuthorizationCommunicator.LogoutSystem(): Exception caught:", ex);
            }
        }
    }
}
