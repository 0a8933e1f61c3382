using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.Proxy
{
	/// <summary>
	/// One delegate type serves every survey notification, so a new kind derives from
	/// SurveyNotification instead of adding another event.
	/// </summary>
	public delegate void SurveyNotificationDelegate(SurveyNotification Notification);

	/// <summary>
	/// The proxy interface of the survey component.
	/// </summary>
	public interface ISurveyServiceProxy
	{
		/// <summary>
		/// Device status, relay session and real-time notifications all arrive here. Every method
		/// on this interface takes SessionID as its first argument. The Ack methods receive only
		/// that session, with no device or sender identifier. RequestRTSession and StopRTSession
		/// are the methods that also take a DeviceGUID. The client relay start returns an array of
		/// casters, while both server relay calls return a single one. ActivateRelayServerSession
		/// names a mountpoint rather than passing a RelayDataStream.
		/// </summary>
		event SurveyNotificationDelegate OnSurveyNotification;

		/// <summary>
		///
		///    Update the Device information and the connection information preferences to the service.
		/// </summary>
		void SetSessionInfo(ulong SessionID, DeviceInfo deviceInfo, ComputerInfo computerInfo, ApplicationInfo applicationInfo);

		/// <summary>
		///
		///    Update the Device information and the connection information preferences to the service.
		/// </summary>
		void SetSessionInfo(ulong SessionID, DeviceInfo deviceInfo, ComputerInfo computerInfo, ApplicationInfo applicationInfo, OSVersionInfo osVersionInfo);

		/// <summary>
		/// Acq. the start of real time data exchange.
		/// </summary>
		void AckRealTimeDataStartRequest(ulong SessionID);

		/// <summary>
		/// Acq. the stop of real time data exchange.
		/// </summary>
		void AckRealTimeDataStopRequest(ulong SessionID);

		/// <summary>
		/// Send real-time data to other application. 
		/// </summary>
		void SendRTData(ulong SessionID, string RealTimeData);

		/// <summary>
		/// Requests the Rt session.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="DeviceGUID">The device GUID.</param>
		void RequestRTSession(ulong SessionID, string DeviceGUID);

		/// <summary>
		/// Stops the Rt session.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="DeviceGUID">The device GUID.</param>
		void StopRTSession(ulong SessionID, string DeviceGUID);
		
		/// <summary>
		/// Gets the project connections for the session project.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <returns>Retrieve the list of logged device for a project.</returns>
		/// <remarks>This method works only with the user and the project it is logged into.</remarks>
		ProxyProjectConnection[] GetProjectConnections(ulong SessionID);

		/// <summary>
		/// Sets thedevive current position.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="Position">The position.</param>
		void SetDeviceCurrentPos(ulong SessionID, Wgs84Position Position, System.DateTime AcquisitionDateTime);

		/// <summary>
		/// Attaches the localization device.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="deviceInfo">The device info.</param>
		/// <param name="integrated">if set to <c>true</c> means the device is imconnected to the app.</param>
		void AttachLocalizationDevice(ulong SessionID, DeviceInfo deviceInfo, bool integrated);

		/// <summary>
		/// Detaches the localization device.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="deviceInfo">The device info.</param>
		void DetachLocalizationDevice(ulong SessionID, DeviceInfo deviceInfo);

		/// <summary>
		/// Starts the relay client session.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="Position">The position.</param>
		/// <returns>Retrieve the relay caster connected to.</returns>
		/// <remarks>Only one client relay session can be connected.</remarks>
		RelayCaster[] StartRelayClientSession(ulong SessionID, Wgs84Position Position);

		/// <summary>
		/// Starts the relay server session.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="position">The position.</param>
		/// <param name="relayDataStream">The relay data stream.</param>
		/// <returns>Retrieve the relay caster connected to.</returns>
		RelayCaster StartRelayServerSession(ulong SessionID, Wgs84Position position, RelayDataStream relayDataStream);

		/// <summary>
		/// Gets the relay streams.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="casterIdentifier">The caster identifier.</param>
		/// <returns>Retrieve the list of RelayStream of a caster.</returns>
		RelayDataStream[] GetRelayStreams(ulong SessionID, string casterIdentifier);

		/// <summary>
		/// Stops the relay client session.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		void StopRelayClientSession(ulong SessionID);

		/// <summary>
		/// Stops the relay server session.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		void StopRelayServerSession(ulong SessionID);

		/// <summary>
		/// Initializes the relay server session.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="position">The position.</param>
		/// <param name="relayDataStream">The relay data stream.</param>
		RelayCaster InitRelayServerSession(ulong SessionID, Wgs84Position position, RelayDataStream relayDataStream);

		/// <summary>
		/// Activates the relay server session.
		/// </summary>
		/// <param name="SessionID">The session ID.</param>
		/// <param name="mountpointName">Name of the mountpoint.</param>
		void ActivateRelayServerSession(ulong SessionID, string mountpointName);

	}
}
