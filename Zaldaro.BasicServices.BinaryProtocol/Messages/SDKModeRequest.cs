/*
 * Carries an in-session request that holds an IP string. Encode writes the IP after the base
 * session fields, and Decode reads them back in the same order. The stream constructor passes the
 * stream to the base class, and the public constructor stores the session ID and the IP.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class SDKModeRequest: InSessionRequest 
    {
	    private string _ip;
	    public string Ip {
		    get { return _ip; } 
            set { _ip = value;} 
	    }

	    public override short MessageType		{
		    get { return (short)BasicServiceMessages.SDKModeRequest; }
	    }

        protected SDKModeRequest()
        {
        }
        internal SDKModeRequest(Stream ByteStream)
			: base(ByteStream)
		{
        }

        public SDKModeRequest(UInt64 SessionID, string ip) : base(SessionID)
        {
            this.Ip = ip;
            // A null IP is replaced by an empty string, so Encode always has a string to write.
            if (this.Ip == null) { this.Ip = String.Empty; }
        }

		// --------------------------------------------------------------
		//	Decode
		// --------------------------------------------------------------
        protected override void Decode(Stream ByteStream)
		{
			base.Decode(ByteStream);
            this.Ip = ZaldaroMessageDecoder.ReadString(ByteStream); 
		}

		// --------------------------------------------------------------
		//	Encode
		// --------------------------------------------------------------
        protected override void Encode(Stream ByteStream)
		{
			base.Encode(ByteStream);
			// The IP must come after the base fields, mirroring Decode's read order, or it would
			// be read from the wrong bytes.
			ZaldaroMessageEncoder.Write(ByteStream, this.Ip);
		}
    }

}
