/*
 * Declares the per-session project contract: list, create and open projects, list a project's
 * members, and receive pushed project notifications through an event.
 */
namespace Zaldaro.SurveyServices.Proxy
{
	public delegate void ProjectNotificationDelegate(ProjectNotification Notification);

	public interface IProjectProxy
	{
		event ProjectNotificationDelegate OnProjectNotification;

		ProxyProject[] GetProjects(ulong SessionID);

		ProxyProject CreateProject(ulong SessionID, string ProjectName);

		ProxyProjectMember[] GetProjectUsers(ulong SessionID, ulong ProjectID);

		ProxyProject OpenProject(ulong SessionID, ulong ProjectID );
	}
}
