/*
 * Separate catchable subclass of ZaldaroServerException; its constructor hands all three arguments
 * straight to the base.
 */
namespace Zaldaro.BasicServicesModel
{
    public class DeviceManagerException : ZaldaroServerException
    {
        public DeviceManagerException(long Code, string message, string DetailedMessage) :
            base(Code, message, DetailedMessage)
        {

        }
    }
}
