/*
 * Wire form of one connection to a project: the user's session, the device it uses and the project
 * it has open, if any. Encode writes the user name, the service type as one byte, seven device
 * strings and an optional project. Decode reads the same fields back in the same order, so adding
 * or moving a field means changing both methods together.
 */
using System;
using System.IO;
using Zaldaro.SurveyServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol;

namespace Zaldaro.SurveyServices.BinaryProtocol
{
    public class ProjectConnectionInfo
    {
        public Zaldaro.BasicServicesModel.SessionInfo UserSession;
        public Zaldaro.SurveyServicesModel.DeviceInfo ConnectedDevice;
        public ProjectInfo ConnectedProject;

        public void Decode(Stream ByteStream)
        {
            // UserSession
            string user = ZaldaroMessageDecoder.ReadString(ByteStream);
            // The service type is one raw byte, matching the cast to Byte in Encode.
            Zaldaro.BasicServicesModel.ServiceType serviceType = (Zaldaro.BasicServicesModel.ServiceType) ByteStream.ReadByte();
            UserSession = new Zaldaro.BasicServicesModel.SessionInfo(user, serviceType);

            // ConnectedDevice
            ConnectedDevice = new Zaldaro.SurveyServicesModel.DeviceInfo();
            // Device strings are read in exactly the order Encode writes them: DeviceID, Name, SN,
            // DeviceModel, DeviceType, FWVersion, HWRevision.
            ConnectedDevice.DeviceID = ZaldaroMessageDecoder.ReadString(ByteStream);
            ConnectedDevice.Name = ZaldaroMessageDecoder.ReadString(ByteStream);
            ConnectedDevice.SN = ZaldaroMessageDecoder.ReadString(ByteStream);
            ConnectedDevice.DeviceModel = ZaldaroMessageDecoder.ReadString(ByteStream);
            ConnectedDevice.DeviceType = ZaldaroMessageDecoder.ReadString(ByteStream);
            ConnectedDevice.FWVersion = ZaldaroMessageDecoder.ReadString(ByteStream);
            ConnectedDevice.HWRevision = ZaldaroMessageDecoder.ReadString(ByteStream);

            // ConnectedProject, which may be null
            ConnectedProject = ProjectInfo.DecodeOptional(ByteStream);
        }

        public void Encode(Stream ByteStream)
        {
            // UserSession
            ZaldaroMessageEncoder.Write(ByteStream, UserSession.Username);
            // Only the low byte of the service type is written, and Decode reads back exactly one
            // byte.
            ByteStream.WriteByte((Byte)UserSession.ServiceType);

            // ConnectedDevice
            ZaldaroMessageEncoder.Write(ByteStream, ConnectedDevice.DeviceID);
            ZaldaroMessageEncoder.Write(ByteStream, ConnectedDevice.Name);
            ZaldaroMessageEncoder.Write(ByteStream, ConnectedDevice.SN);
            ZaldaroMessageEncoder.Write(ByteStream, ConnectedDevice.DeviceModel);
            ZaldaroMessageEncoder.Write(ByteStream, ConnectedDevice.DeviceType);
            ZaldaroMessageEncoder.Write(ByteStream, ConnectedDevice.FWVersion);
            ZaldaroMessageEncoder.Write(ByteStream, ConnectedDevice.HWRevision);

            // ConnectedProject, which may be null
            ProjectInfo.EncodeOptional(ByteStream, ConnectedProject);
        }

    }
}
