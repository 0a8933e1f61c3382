/*
 * Client-side view of one project, holding its ID, a project inbox and a reference to the service.
 * Each instance subscribes to the service's project proxy in its constructor and stays subscribed
 * until Dispose. It turns notifications about its own project ID into member added/removed and
 * sub-object events. GetMembers fetches the member list on demand using the current session.
 */
using System.Collections.Generic;
using System.Security;
using Zaldaro.SurveyServicesModel;
using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;
using Zaldaro.SurveyServices.Proxy;

namespace Zaldaro.SurveyServices.Access
{
    internal class ProjectImpl : Project
    {
        private ZaldaroSurveyService _SurveyService;

        private InboxImpl _ProjectInbox;

        internal ProjectImpl(ZaldaroSurveyService SurveyService, ulong ProjectID, ulong InboxID, string Name)
            : base(Name,ProjectID)
        {
            _SurveyService = SurveyService;
            // The inbox name comes from the project name, so a project named "Survey A" gets an
            // inbox named "Survey A inbox".
            _ProjectInbox = new ProjectInboxImpl(SurveyService, InboxID, string.Format("{0} inbox",Name));

            _SurveyService.ProjectProxy.OnProjectNotification += new ProjectNotificationDelegate(ProjectProxy_OnProjectNotification);
        }

        private void ProjectProxy_OnProjectNotification(ProjectNotification Notification)
        {
            // Every ProjectImpl receives all project notifications from the shared proxy, so this
            // check keeps only those for this project.
            if (Notification.Project.ProjectID != base.ProjectID)
            {
                return;
            }

            if (Notification is UserAddedToProjectNotification)
            {
                this.FireUserAddedToProject( (UserAddedToProjectNotification)Notification );
            }
            else if (Notification is UserRemovedFromProjectNotification)
            {
                ProxyProjectMember user = ((UserRemovedFromProjectNotification)Notification).ProjectMember;
                ProjectMemberImpl member = new ProjectMemberImpl(user.UserLogin, _SurveyService, user.InboxID);
                // An exception from a member-removed handler is ignored so that the sub-object
                // removal below still fires.
                try
                {
                    base.FireUserRemovedFromProject(member);
                }
                catch { }
                base.FireSubObjectRemoved(member);
            }
        }

        internal void FireUserAddedToProject(UserAddedToProjectNotification Notification)
        {
            ProxyProjectMember user = Notification.ProjectMember;
            ProjectMemberImpl member = new ProjectMemberImpl(user.UserLogin, _SurveyService, user.InboxID);
            try
            {
                base.FireUserAddedToProject(member);
            }
            catch { }
            // Runs after the member-added event whether or not its handlers threw.
            base.FireSubObjectAdded(member);
        }

        public override ProjectMember[] GetMembers()
        {
            ProxyProjectMember[] usrs;
            try
            {
                // GetSessionIDIfLogged is called inside the try, so when no session is open the
                // session timer is still restarted before the exception propagates.
                usrs = _SurveyService.ProjectProxy.GetProjectUsers(_SurveyService.GetSessionIDIfLogged(), base.ProjectID);
            }
            finally
            {
                _SurveyService.NotifySessionTimer();
            }
            List<ProjectMemberImpl> projMembers = new List<ProjectMemberImpl>();
            // Each member gets its own user inbox, built from the login and inbox ID returned by
            // the server.
            foreach (ProxyProjectMember usr in usrs)
            {
                projMembers.Add(new ProjectMemberImpl(usr.UserLogin, _SurveyService, usr.InboxID));
            }
            return projMembers.ToArray();
        }

        public override Inbox ProjectInbox
        {
            get { return _ProjectInbox; }
        }

        protected override void  Dispose(bool Disposing)
        {
 	         base.Dispose(Disposing);
             _SurveyService.ProjectProxy.OnProjectNotification -= new ProjectNotificationDelegate(ProjectProxy_OnProjectNotification);
        }

    }
}
