/*
 * Defines the notification types passed to survey proxy subscribers: device status and relay
 * server session events derive straight from the base, while real-time notifications split into
 * session control requests and device-centred push messages that carry either data or a session
 * status.
 */
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServicesModel;

namespace Zaldaro.SurveyServices.Proxy
{
	#region SurveyNotifications

	public class SurveyNotification
	{
	}

	public class DeviceStatusNotification : SurveyNotification
	{
		public ProxyProjectConnection ProjectConnectionData;
	}

	public class RelayServerSessionEndedNotification : SurveyNotification
	{
		public RelayCaster RelayCaster;
	}

	public class RelayServerSessionStartedNotification : SurveyNotification
	{
		public RelayCaster RelayCaster;
	}
	
	#endregion
	
	#region RealTimeNotifications

	/// <summary>
	/// Abstract, so only its concrete subclasses can be created; it groups the real-time messages
	/// for type checks.
	/// </summary>
	public abstract class RealTimeNotification : SurveyNotification
	{
	}

	#region RealTimeSessionControlNotifications

	public class RealTimeStartRequestNotification : RealTimeNotification
	{
		public SessionInfo SenderSessionInfo;
	}

	public class RealTimeStopRequestNotification : RealTimeNotification
	{
	}

	#endregion
	
	#region RealTimePushNotifications

	/// <summary>
	/// All Push notification are device centered
	/// </summary>
	public abstract class RealTimePushNotification : RealTimeNotification
	{
		/// <summary>
		/// Identifies the device that each push message concerns.
		/// </summary>
		public string DeviceGUID;
	}

	public class RealTimeDataNotification : RealTimePushNotification
	{
		public string RealTimeData;
	}

	public class RealTimeStatusNotification : RealTimePushNotification
	{
		public Zaldaro.SurveyServices.Access.RealTimeSession.SessionStatus Status;
	}

	#endregion

	#endregion
}
