/*
 * Inbox backed by a ZaldaroSurveyService: it keeps the server-side inbox ID and hands uploads and
 * listings to the service, which supplies the proxy and the current session ID, while subclasses
 * add only InboxType.
 */
using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;

namespace Zaldaro.SurveyServices.Access
{
    internal abstract class InboxImpl : Inbox
    {
        private ulong _ID;

        private ZaldaroSurveyService _SurveyService;

        public InboxImpl(ZaldaroSurveyService SurveyService, ulong ID ,string Name):
            base(Name)
        {
            _ID = ID;
            _SurveyService = SurveyService;
        }

        public override ulong ID
        {
            get { return _ID; }
        }

        public override void UploadFiles(ZaldaroFile[] files)
        {
            // The upload goes through the service with this inbox as its only target.
            _SurveyService.UploadFiles(files, new Inbox[] { this });
        }

        public override ZaldaroFileInfo[] ListFiles()
        {

            return _SurveyService.FileTransferProxy.ListFiles( _SurveyService.GetSessionIDIfLogged(), this);
        }

    }
}
