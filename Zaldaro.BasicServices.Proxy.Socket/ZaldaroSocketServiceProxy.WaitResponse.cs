using System;

using Zaldaro.BasicServices.BinaryProtocol.Messages;

namespace Zaldaro.BasicServices.Proxy.Socket
{
    public partial class ZaldaroSocketServiceProxy
    {
        /// <summary>
        /// Waits the response of a sent message: a timeout or an exception answered by the server
        /// becomes the typed Zaldaro exception.
        /// </summary>
        private T WaitResponse<T>(Response PendingResponse, int millisecondsTimeout) where T : ZaldaroMessage
        {
            ZaldaroMessage msg;
            try
            {
                msg = PendingResponse.Wait(millisecondsTimeout);
            }
            catch (Exception ex)
            {
                // A timeout becomes ZaldaroCommunicationTimeoutException. A server exception is
                // mapped by its code in GetTypedZaldaroException.
                throw GetZaldaroException(ex);
            }
            // A response of another type makes this cast throw InvalidCastException outside the
            // mapping above.
            return (T)msg;
        }
    }
}
