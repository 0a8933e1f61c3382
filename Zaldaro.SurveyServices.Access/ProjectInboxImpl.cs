/*
 * Project inbox that inherits ID handling, uploads and listings from InboxImpl and only reports
 * its type as "Project"; ProjectImpl creates one for each project instance.
 */
using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;
using Zaldaro.SurveyServices.Proxy;

namespace Zaldaro.SurveyServices.Access
{
    internal class ProjectInboxImpl : InboxImpl
    {
        public ProjectInboxImpl(ZaldaroSurveyService SurveyService, ulong ID, string Name)
            : base(SurveyService, ID, Name)
        {
            
        }

        public override string InboxType
        {
            get
            {
                return "Project";
            }
        }
    }
}
