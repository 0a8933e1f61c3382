/*
 * Defines project event payloads: a base that carries the affected project, subclasses for
 * creation, deletion and member changes, and a record that ties a user session, connected device
 * and project together.
 */
namespace Zaldaro.SurveyServices.Proxy
{
	#region Event Notifications Class

	/// <summary>
	/// The created and deleted subclasses add no fields, so only their runtime type tells them
	/// apart.
	/// </summary>
	public class ProjectNotification
	{
		public ProxyProject Project;
	}

	public class ProjectCreatedNotification : ProjectNotification
	{
	}

	public class ProjectDeletedNotification : ProjectNotification
	{
	}

	public class UserAddedToProjectNotification : ProjectNotification
	{
		public ProxyProjectMember ProjectMember;
	}

	public class UserRemovedFromProjectNotification : ProjectNotification
	{
		public ProxyProjectMember ProjectMember;
	}

	#endregion


	public class ProxyProjectConnection
	{
		public Zaldaro.BasicServicesModel.SessionInfo UserSession;
		public Zaldaro.SurveyServicesModel.DeviceInfo ConnectedDevice;
		public ProxyProject ConnectedProject;

		/// <summary>
		/// Stores the three references as given, with no null checks.
		/// </summary>
		public ProxyProjectConnection(Zaldaro.BasicServicesModel.SessionInfo userSession, Zaldaro.SurveyServicesModel.DeviceInfo connectedDevice, ProxyProject connectedProject)
		{
			UserSession = userSession;
			ConnectedDevice = connectedDevice;
			ConnectedProject = connectedProject;
		}
	}
}
