/*
 * Stores the base address string passed to its constructor in a private field.
 */
using System;



namespace Fenvevo.Device.Controllers.FirmwareController.HttpServer
{
    public class BaseParams
    {
        private String baseAddress;

        public BaseParams(String baseAddress)
        {
            this.baseAddress = baseAddress;
        }
    }
}
