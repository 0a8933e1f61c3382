// Stand-in for OpenNETCF's FTP client (OpenNETCF.Net.Ftp.FtpWebRequest), which NuGet does not serve.
// It holds only the members ZaldaroSocketServiceProxy calls and hands the work on to the
// framework's System.Net.FtpWebRequest.
using System;
using System.IO;
using System.Net;

namespace OpenNETCF.Net.Ftp
{
    public class FtpWebRequest
    {
        private System.Net.FtpWebRequest _Request;

        public FtpWebRequest(Uri RequestUri)
        {
            _Request = (System.Net.FtpWebRequest)WebRequest.Create(RequestUri);
        }

        public string Method
        {
            get { return _Request.Method; }
            set { _Request.Method = value; }
        }

        public ICredentials Credentials
        {
            get { return _Request.Credentials; }
            set { _Request.Credentials = value; }
        }

        public Stream GetRequestStream()
        {
            return _Request.GetRequestStream();
        }

        public WebResponse GetResponse()
        {
            return _Request.GetResponse();
        }
    }
}
