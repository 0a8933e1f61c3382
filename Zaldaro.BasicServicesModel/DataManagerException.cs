/*
 * Exception subclass adding no members; it passes code, message and detailed message unchanged to
 * ZaldaroServerException.
 */
namespace Zaldaro.BasicServicesModel
{
    public class DataManagerException : ZaldaroServerException
    {
        public DataManagerException(long Code, string message, string DetailedMessage) :
            base(Code, message, DetailedMessage)
        {

        }
    }
}
