/*
 * Two responses that report a failure to the sender. ExceptionResponse sends only the exception
 * message, so the receiver rebuilds a plain Exception with that text and loses the original type.
 * ZaldaroExceptionResponse first runs the base Encode, which already writes the message. It then
 * writes the message again, the code and the detailed message. Its Decode mirrors this and
 * replaces the plain Exception that the base Decode built with a ZaldaroException.
 */
using System;
using System.IO;

using Zaldaro.BasicServicesModel;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class ExceptionResponse : ZaldaroResponse
    {
        protected Exception _Exception;

        public Exception Exception {
            get {
                return _Exception;
            }
        }

        protected ExceptionResponse() { }

        internal ExceptionResponse(Stream ByteStream)
            : base( ByteStream ) {
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode( ByteStream );
            ZaldaroMessageEncoder.Write(ByteStream, _Exception.Message);
        }

        protected override void Decode(Stream ByteStream) {
            base.Decode( ByteStream );
            String Message = ZaldaroMessageDecoder.ReadString(ByteStream);
            _Exception = new Exception( Message );
        }

        public ExceptionResponse(UInt16 ReferenceMsgID, Exception ex) : base(ReferenceMsgID) {
            _Exception = ex;
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.ExceptionResponse;
            }
        }
    }

    public class ZaldaroExceptionResponse : ExceptionResponse
    {
        /// <summary>
        /// Uses as rather than a cast, so it yields null when the stored exception is not a
        /// ZaldaroException.
        /// </summary>
        public ZaldaroException ZaldaroEx { get { return _Exception as ZaldaroException; } }
        protected ZaldaroExceptionResponse() { }

        internal ZaldaroExceptionResponse(Stream ByteStream) : base(ByteStream) {}

        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            // The direct cast throws InvalidCastException if _Exception is not a ZaldaroException;
            // the public constructor accepts only that type.
            ZaldaroException mex = (ZaldaroException)_Exception;
            ZaldaroMessageEncoder.Write(ByteStream, mex.Message);
            ZaldaroMessageEncoder.Write(ByteStream, mex.Code);
            ZaldaroMessageEncoder.Write(ByteStream, mex.DetailedMessage);
        }

        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // This second copy of the message follows the one the base Decode already consumed.
            // Code is read as a signed 64-bit value.
            String Message = ZaldaroMessageDecoder.ReadString(ByteStream);
            Int64 Code = ZaldaroMessageDecoder.ReadLong(ByteStream);
            String DetailedMessage = ZaldaroMessageDecoder.ReadString(ByteStream);
            _Exception = new ZaldaroException(Code, Message, DetailedMessage);
        }

        public ZaldaroExceptionResponse(UInt16 ReferenceMsgID, ZaldaroException ex) : base(ReferenceMsgID, ex) { }

        public override short MessageType
        {
            get
            {
                return (short)BasicServiceMessages.ZaldaroExceptionResponse;
            }
        }
    }
}
