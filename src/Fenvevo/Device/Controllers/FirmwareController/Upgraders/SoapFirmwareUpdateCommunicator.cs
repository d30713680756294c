/*
 * Drives a device's SOAP firmware-update service for one session. The constructor logs in through
 * SoapAuthenticationAuthorizationCommunicator, then gives the resulting user token to a service
 * client aimed at the device URI, so any exception from login escapes the constructor. Callers
 * then probe with IsSupported, start an update with SendUpdateRequest, and poll
 * CheckDownloadStatus with the id that call returns. Logout ends the session.
 */
using System;
using Fenvevo.Core.Adaptors.Soap;
using Fenvevo.Core.Services.Soap.FeatureExtention.FirmwareUpgrade;
using Fenvevo.Device.Controllers.FirmwareController.DeviceCommunicator;
using log4net;
using Sample;

namespace Fenvevo.Device.Controllers.FirmwareController.Upgraders
{
public sealed class SoapFirmwareUpdateCommunicator
{
    private static readonly ILog Log = LogManager.GetLogger("fenvevo.log");

    private readonly IFirmwareUpdateService _firmwareUpdateService;

    #region Construction
    /// <summary>
    /// Инициализирует объект класса.
    /// </summary>
    /// <param name="soapParams">Параметры для входа по сопу</param>
    public SoapFirmwareUpdateCommunicator(SoapParams soapParams)
    {
        // The order matters: the token exists only after LoginSystem, and it is copied onto the
        // client right after the client is created.
        _authenticationService = new SoapAuthenticationAuthorizationCommunicator(soapParams);
        _authenticationService.LoginSystem();
        _firmwareUpdateService = CreateFirmwareUpdateService(soapParams);
        _firmwareUpdateService.UserToken = _authenticationService.UserToken;
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Создает сервис обновления прошивки.
    /// </summary>
    /// <param name="soapParams">Параметры для создания сервиса</param>
    /// <returns>Сервис обновления прошивки</returns>
    private static IFirmwareUpdateService CreateFirmwareUpdateService(SoapParams soapParams)
	{
		IFirmwareUpdateService firmwareUpdateService = new Sample.FirmwareUpdateServiceEx();
        // Only the fixed local host-and-port prefix of the generated default URL is replaced by
        // soapParams.Uri, so the rest of the path is kept. A URL without that exact text is left
        // unchanged.
        firmwareUpdateService.Url = firmwareUpdateService.Url.Replace("http://127.0.0.1:9090", soapParams.Uri);
        firmwareUpdateService.Timeout = soapParams.SoapTimeout;
        return firmwareUpdateService;
    }

    #endregion  Initialization

    #region Operations

    /// <summary>
    /// Проверяет, отвечает ли устройство на запрос информации о сервисе.
    /// </summary>
    /// <param name="firmwareUpdateParams">Параметры обновления прошивки</param>
    /// <returns>Признак поддержки</returns>
    public bool IsSupported(FW_Upgrade_Tool.UpgradeParameters firmwareUpdateParams)
	{
		// Any exception from the service information call, whatever its cause, is taken to mean
		// the device does not support the service.
		try
		{
			var serviceInformationRequest = new get_service_informationRequest();
			
			_firmwareUpdateService.get_service_information(serviceInformationRequest);
            return true;
		}
        catch (Exception)
        {
            return false;
		}
	}

    /// <summary>
    /// Отправляет запрос на обновление прошивки.
    /// </summary>
    /// <param name="firmwareUpgradeParams">Параметры для запроса на обновление прошивки</param>
    /// <returns>Результат запроса</returns>
    public FirmwareUpdateResult SendUpdateRequest(FW_Upgrade_Tool.UpgradeParameters firmwareUpgradeParams)
    {
        start_firmware_updateRequest firmwareUpdateRequest = GetFirmwareUpdateRequest(firmwareUpgradeParams);
        // The cast holds because CreateFirmwareUpdateService always builds a
        // FirmwareUpdateServiceEx. Unlike in CheckDownloadStatus, exceptions here reach the
        // caller.
        start_firmware_updateResponse firmwareUpdateResponse = ((FirmwareUpdateServiceEx)_firmwareUpdateService).start_firmware_update_ex(firmwareUpdateRequest);
        FirmwareUpdateResult updateResult = new FirmwareUpdateResult
        {
            Id = firmwareUpdateResponse.id,
            Result = firmwareUpdateResponse.result
        };
        return updateResult;
    }

    /// <summary>
    /// Проверяет статус загрузки.
    /// </summary>
    /// <param name="id">Идентификатор запроса</param>
    /// <returns>Результат проверки</returns>
    public DownloadStatusResult CheckDownloadStatus(int id)
	{
		Log.Debug("SoapFirmwareUpdateCommunicator.CheckDownloadStatus(): Started");
		var result = new DownloadStatusResult();
		var request = new get_download_statusRequest { id = id };

		// Exceptions are logged and reported as CALL_INTERNAL_ERROR instead of being rethrown. A
		// null response leaves the result at its defaults.
		try
		{
			var downloadStatusResponse = _firmwareUpdateService.get_download_status(request);

			if (downloadStatusResponse != null)
			{
				result.Result = downloadStatusResponse.result;
				result.Status = downloadStatusResponse.status;
			}
		}
		catch (System.Exception exception)
		{
			Log.Error("SoapFirmwareUpdateCommunicator.CheckDownloadStatus(): Exception caught:", exception);
			result.Result = RESULT_CODE_TYPE.CALL_INTERNAL_ERROR; // call fail
		}
		
		Log.Debug("SoapFirmwareUpdateCommunicator.CheckDownloadStatus(): Finished");
		return result;
	}
	#endregion

    #region Internals

    /// <summary>
    /// The address is placed only in the IPv4 field of the host information.
    /// </summary>
    private static start_firmware_updateRequest GetFirmwareUpdateRequest(FW_Upgrade_Tool.UpgradeParameters firmwareUpgradeParams)
    {
        return new start_firmware_updateRequest
        {
            host_information = new HOST_INFORMATION_ENTRY
            {
                ipv4_address = new IPV4_ADDRESS_TYPE
                {
                    Value = firmwareUpgradeParams.Address
                }
            },
            port_number = firmwareUpgradeParams.PortNumber,
            path = firmwareUpgradeParams.Path,
            master_file_name = firmwareUpgradeParams.MasterFileName
        };
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Выполняет разлогинирование.
    /// </summary>
    public void Logout()
    {
        // Uses the token obtained at construction; the null check returns quietly rather than
        // throwing.
        if (_authenticationService is null) return;
        _authenticationService.LogoutSystem(_authenticationService.UserToken);
    }

    #endregion  Public methods

    #region Fields

    /// <summary>
    /// Public and readonly, so callers share this login session, which Logout ends.
    /// </summary>
    public readonly SoapAuthenticationAuthorizationCommunicator _authenticationService;

    #endregion  Fields
}
}
