/*
 * Maps the authentication status a device reports to the authentication type sent in a login
 * request. DIGEST stays DIGEST, while NONE, AUTO and any other value become NORMAL, so an unknown
 * status never throws.
 */
using Fenvevo.Core.Services.Soap.AuthenticationAuthorization;
using static Fenvevo.Core.Services.Soap.AuthenticationAuthorization.AUTHENTICATION_TYPE;
using static Fenvevo.Core.Services.Soap.AuthenticationAuthorization.AUTHENTICATION_STATUS_TYPE;

namespace Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator {
    public sealed class SoapConverterHelper {
        public static AUTHENTICATION_TYPE ToAuthenticationType(AUTHENTICATION_STATUS_TYPE authenticationStatusType) {
            AUTHENTICATION_TYPE type;

            switch (authenticationStatusType) {
                case AUTHENTICATION_STATUS_TYPE_NONE:
                case AUTHENTICATION_STATUS_TYPE_AUTO:
                    type = AUTHENTICATION_TYPE_NORMAL;
                    break;
                case AUTHENTICATION_STATUS_TYPE_DIGEST:
                    type = AUTHENTICATION_TYPE_DIGEST;
                    break;
                default:
                    type = AUTHENTICATION_TYPE_NORMAL;
                    break;
            }

            return type;
        }

    }
}
