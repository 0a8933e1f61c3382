/*
 * Groups notification messages without adding fields, so their payload follows the header
 * directly.
 */
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public abstract class ZaldaroNotification : ZaldaroMessage
    {
        protected ZaldaroNotification(Stream ByteStream) : base(ByteStream) {}
        protected ZaldaroNotification() : base() { }
    }       
}
