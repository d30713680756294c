/*
 * Drives SoapFirmwareUpdateCommunicator against a SoapPeer on loopback. It covers signing in at
 * construction, then starting an update and checking download status with the token from sign-in.
 * Each test starts its own peer, so the recorded calls come from that test alone.
 */
using System;
using System.Linq;
using Fenvevo.Core.Adaptors.Soap;
using Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade;
using Fenvevo.Device.Controllers.FirmwareController.Upgraders;
using Xunit;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>Jobs 8 and 9: SOAP sign-in and the install commands, against a peer on 127.0.0.1.</summary>
    public class SoapCommunicatorTests
    {
        /// <summary>The settings PrinterAuthentication builds, on the peer's port over HTTP.</summary>
        private static SoapParams Params(SoapPeer peer, string user, string password) =>
            new SoapParams("127.0.0.1", false, true, peer.Port, 10000, user, password, " ", " ", true);

        [Fact]
        public void AnAdministratorSignsInAndTheUpdateRequestCarriesTheToken()
        {
            using var peer = new SoapPeer();
            var communicator = new SoapFirmwareUpdateCommunicator(Params(peer, "admin", "secret"));

            // Only the address, port and master file name are given; the path and protocol in the
            // request come from the communicator.
            FirmwareUpdateResult result = communicator.SendUpdateRequest(new UpgradeParameters { Address = "127.0.0.2", PortNumber = 8443, MasterFileName = "DL_NWDL.ABC" });

            // 17 is the fixed id SoapPeer returns for start_firmware_update.
            Assert.Equal((17, RESULT_CODE_TYPE.RESULT_CODE_TYPE_OK), (result.Id, result.Result));
            // Digest mode asks for the method that the printer reports.
            Assert.Equal("AUTHENTICATION_TYPE_DIGEST", peer.Calls["login_system"].Call.Elements().First(e => e.Name.LocalName == "authentication_method").Value);
            var (call, token) = peer.Calls["start_firmware_update"];
            // This is the token login_system issued to admin, sent back in the SOAP header.
            Assert.Equal(SoapPeer.Token + "-admin", token);
            // The download host is simple content: the address is the element's own text.
            var host = call.Descendants().First(e => e.Name.LocalName == "ipv4_address");
            Assert.Equal((false, "127.0.0.2"), (host.HasElements, host.Value));
            Assert.Equal(new[] { "8443", "nwdl/", "DL_NWDL.ABC", "fwupdate_protocol_type_https" },
                         new[] { "port_number", "path", "master_file_name", "protocol" }
                             .Select(name => call.Descendants().First(e => e.Name.LocalName == name).Value));
        }

        [Theory]
        [InlineData("user", "secret")]
        [InlineData("admin", "wrong")]
        public void ANonAdministratorOrAFailedSignInThrows(string user, string password)
        {
            using var peer = new SoapPeer();

            // The constructor signs in. "user" gets only user access and "wrong" fails login, and
            // both end in an Exception with the message auth_fail.
            var error = Assert.Throws<Exception>(() => new SoapFirmwareUpdateCommunicator(Params(peer, user, password)));
            Assert.Equal("auth_fail", error.Message);
        }

        [Fact]
        public void CheckDownloadStatusReportsTheStatusAndAnInternalErrorWhenThePeerIsGone()
        {
            // There is no using here, because the peer is disposed partway through to test the
            // failure path.
            var peer = new SoapPeer();
            var communicator = new SoapFirmwareUpdateCommunicator(Params(peer, "admin", "secret"));

            DownloadStatusResult status = communicator.CheckDownloadStatus(17);
            Assert.Equal((RESULT_CODE_TYPE.RESULT_CODE_TYPE_OK, STATUS_TYPE.STATUS_TYPE_READY), (status.Result, status.Status));
            // 17 is the one id SoapPeer answers READY for.
            Assert.Equal(SoapPeer.Token + "-admin", peer.Calls["get_download_status"].Token);

            peer.Dispose();
            // With the listener closed the call fails, and the communicator reports
            // CALL_INTERNAL_ERROR instead of throwing.
            Assert.Equal(RESULT_CODE_TYPE.CALL_INTERNAL_ERROR, communicator.CheckDownloadStatus(17).Result);
        }
    }
}
