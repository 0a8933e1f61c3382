/*
 * Reports storage quota to the requester: the referenced request's MsgID, then the total and used
 * quota as two 64-bit values. Decode and Encode call the base first, so the 2-byte reference ID
 * precedes the quota fields, which are read in the order they are written.
 */
using System;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class GetStorageInfoResponse : ZaldaroResponse
    {
        private UInt64 TotalQuotaField;
        public UInt64 TotalQuota
        {
            get { 
                return TotalQuotaField; 
            }
        }

        private UInt64 UsedQuotaField;
        public UInt64 UsedQuota
        {
            get { 
                return UsedQuotaField; 
            }
        }
        
        protected GetStorageInfoResponse() : base() {}
		internal GetStorageInfoResponse(Stream ByteStream):base(ByteStream){}
        public GetStorageInfoResponse(UInt16 ReferenceMsgID, UInt64 TotalQuota, UInt64 UsedQuota)
            : base(ReferenceMsgID)
        {
            this.TotalQuotaField = TotalQuota;
            this.UsedQuotaField	 = UsedQuota;
        }

        public override short MessageType { get { return (short)BasicServiceMessages.GetStorageInfoResponse; } }
        
        protected override void Decode(Stream ByteStream)
        {
            base.Decode(ByteStream);
            // Total is read before used; swapping either pair of lines here or in Encode would
            // silently exchange the two values.
            TotalQuotaField = ZaldaroMessageDecoder.ReadULong(ByteStream);
            UsedQuotaField = ZaldaroMessageDecoder.ReadULong(ByteStream);
        }
        
        protected override void Encode(Stream ByteStream)
        {
            base.Encode(ByteStream);
            ZaldaroMessageEncoder.Write(ByteStream, TotalQuotaField);
            ZaldaroMessageEncoder.Write(ByteStream, UsedQuotaField);
        }
    }
}
