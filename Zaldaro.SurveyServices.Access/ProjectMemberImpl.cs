/*
 * Project member identified by login, carrying a user inbox built from the given inbox ID and
 * named after the login, so login "surveyor1" gives "surveyor1 inbox".
 */
using Zaldaro.SurveyServicesModel;
using Zaldaro.BasicServicesModel;
using Zaldaro.SurveyServices.Proxy;

namespace Zaldaro.SurveyServices.Access
{
    internal class ProjectMemberImpl : ProjectMember
    {
        
        private InboxImpl _UserInbox;

        public ProjectMemberImpl(string userLogin, ZaldaroSurveyService SurveyService, ulong InboxID)
            : base(userLogin)
        {
            _UserInbox = new UserInboxImpl(SurveyService, InboxID, string.Format("{0} inbox", userLogin));
        }

        public override Inbox UserInbox
        {
            get { return _UserInbox; }
        }
    }
}
