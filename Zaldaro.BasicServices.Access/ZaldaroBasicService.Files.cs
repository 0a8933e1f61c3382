/*
 * Wraps the file transfer proxy: uploads to inboxes, uploads of technical dumps and downloads by
 * file ID. Each call reads the session ID first, so it throws NotLoggedException when logged out,
 * and restarts the heartbeat timer in its finally even when it fails.
 */
using System;
using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;
using System.Runtime.CompilerServices;

namespace Zaldaro.BasicServices.Access
{
    public partial class ZaldaroBasicService
    {
        public void UploadFiles(ZaldaroFile[] Files, Inbox[] DestinationInboxes)
        {
            try
            {
                _FileTransferProxy.UploadFiles(GetSessionIDIfLogged(), Files, DestinationInboxes);
            }
            finally
            { NotifySessionTimer(); }
        }

        public void UploadTechInfo(ZaldaroFile file, DumpType dumpType)
        {
            try
            {
                _FileTransferProxy.UploadTechInfo(GetSessionIDIfLogged(),file,dumpType);
            }
            finally
            {
                // The file is disposed here whether or not the upload succeeded, so callers must
                // not reuse it after this call.
                file.Dispose();
                NotifySessionTimer();
            }
        }

        public ZaldaroFile DownloadFile(UInt64 FileID)
        {
            try
            {
                return _FileTransferProxy.DownloadFile(GetSessionIDIfLogged(), FileID);
            }
            finally
            { NotifySessionTimer(); }
        }
    }
}
