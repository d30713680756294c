/*
 * Declares an internal class that has no members.
 */
namespace Fenvevo.Device.Controllers.FirmwareController
{
    internal class BasicConfigurator
    {
    }
}
