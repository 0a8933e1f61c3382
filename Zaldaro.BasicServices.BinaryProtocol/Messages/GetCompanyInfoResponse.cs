/*
 * Reply carrying company details. The constructor chooses the layout: a CompanyInfoEx raises the
 * message version to 2, and anything else keeps the base default. Encode writes eleven strings in
 * a fixed order and, above version 1, a 64-bit storage quota. Decode creates a CompanyInfo or a
 * CompanyInfoEx first, so the quota has somewhere to go, and then reads the same version-dependent
 * layout.
 */
using System;
using System.IO;
using Zaldaro.BasicServicesModel;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    public class GetCompanyInfoResponse : ZaldaroResponse
    {
        private CompanyInfo _CompanyInformation;
        public CompanyInfo CompanyInformation { get { return _CompanyInformation; } }

        protected GetCompanyInfoResponse() { }
        internal GetCompanyInfoResponse(Stream ByteStream) : base( ByteStream ) { }

        public GetCompanyInfoResponse(UInt16 ReferenceMsgID, CompanyInfo CompanyInformation) : base(ReferenceMsgID) {
            _CompanyInformation = CompanyInformation;
            // The as-test succeeds for CompanyInfoEx and its subclasses. A null argument fails it
            // and leaves the version as the base constructor set it.
            if (_CompanyInformation as CompanyInfoEx != null)
            {
                _MsgVersion = 2;
            }
        }

        public override short MessageType {
            get {
                return (short)BasicServiceMessages.GetCompanyInfoResponse;
            }
        }

        protected override void Encode(Stream ByteStream) {
            base.Encode( ByteStream );
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.Address);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.BillingAddress);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.City);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.Country);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.Email);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.Fax);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.Name);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.Phone);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.ShippingAddress);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.State);
            ZaldaroMessageEncoder.Write(ByteStream, _CompanyInformation.ZipCode);
            // The cast below relies on the version having been raised by the CompanyInfoEx check
            // in the constructor. An object at version 2 holding a plain CompanyInfo would throw
            // InvalidCastException here.
            if (_MsgVersion > 1)
            {
                ZaldaroMessageEncoder.Write(ByteStream, ((CompanyInfoEx)_CompanyInformation).StorageTotalQuota);
            }
        }

        protected override void Decode(Stream ByteStream) {
            base.Decode( ByteStream );
            // Uses whatever value _MsgVersion has after base.Decode, so the base fields must be
            // read before the body layout is chosen. Versions 0 and 1 get a plain CompanyInfo.
            if (_MsgVersion<2)
            {
                _CompanyInformation = new CompanyInfo();
            }
            else
            {
                _CompanyInformation = new CompanyInfoEx();
            }

            // These reads keep Encode's exact order: Address, BillingAddress, City, Country,
            // Email, Fax, Name, Phone, ShippingAddress, State, ZipCode.
            _CompanyInformation.Address = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.BillingAddress = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.City = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.Country = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.Email = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.Fax = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.Name = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.Phone = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.ShippingAddress = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.State = ZaldaroMessageDecoder.ReadString(ByteStream);
            _CompanyInformation.ZipCode = ZaldaroMessageDecoder.ReadString(ByteStream);
            if (_MsgVersion > 1)
            {
                ((CompanyInfoEx)_CompanyInformation).StorageTotalQuota = ZaldaroMessageDecoder.ReadULong(ByteStream);
            }
        }
    }
}
