/*
 * User inbox that behaves exactly like InboxImpl apart from reporting its type as "User";
 * ProjectMemberImpl creates one for each member.
 */
using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;

namespace Zaldaro.SurveyServices.Access
{
    internal class UserInboxImpl : InboxImpl
    {
        public UserInboxImpl(ZaldaroSurveyService SurveyService, ulong ID, string Name)
            : base(SurveyService, ID, Name)
        {
            
        }

        public override string InboxType
        {
            get { return "User"; }
        }
    }
}
