/*
 * Exposes the company inbox of the current session as an Inbox whose file operations go through
 * the owning service. The service builds one instance lazily, named from company information
 * fetched from the server, and CloseSession drops it so the next session builds a fresh one.
 */
using System;
using System.Runtime.CompilerServices;
using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;

namespace Zaldaro.BasicServices.Access
{
    public partial class ZaldaroBasicService
    {
        public Inbox CompanyInbox
        {
            get
            {
                // The first read triggers a server call through CompanyInformation, so it throws
                // NotLoggedException when no session is open.
                if (_CompanyInbox == null)
                    _CompanyInbox = new CompanyInbox(this, CompanyInformation.Name);
                return _CompanyInbox;
            }
        }
    }

    internal class CompanyInbox : Inbox
    {
        private ZaldaroBasicService _ZaldaroBasicService;

        internal CompanyInbox(ZaldaroBasicService zaldaroBasicService, String Name) : base(Name)
        {
            _ZaldaroBasicService = zaldaroBasicService;
        }

        /// <summary>
        /// Reports UInt64.MaxValue as its ID, whatever the company.
        /// </summary>
        public override UInt64 ID
        {
            get
            {
                return UInt64.MaxValue;
            }
        }

        public override void UploadFiles(ZaldaroFile[] files)
        {
            _ZaldaroBasicService.UploadFiles(files, new Inbox[] { this });
        }

        public override ZaldaroFileInfo[] ListFiles()
        {
            try 
            {
                // The inbox itself is passed so the proxy lists its files; the heartbeat timer
                // restarts even if the call fails.
                return _ZaldaroBasicService.FileTransferProxy.ListFiles(_ZaldaroBasicService.GetSessionIDIfLogged(), this);
            }
            finally
            { _ZaldaroBasicService.NotifySessionTimer(); }
        }

        public override string InboxType
        {
            get { return "Company"; }
        }
    }
}
