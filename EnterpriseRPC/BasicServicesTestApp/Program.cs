using System;
using System.Reflection;
using zaldaro_service;
using Zaldaro.BasicServices.Access;
using Zaldaro.SurveyServices.Access;

namespace BasicServicesTestApp
{
    static class Program
    {
        static TCPServerThread m_listener;

        /// <summary>
        /// Only Windows CE goes past this check. There it briefly shows and closes an invisible
        /// form. Every other platform returns at once.
        /// </summary>
        public static void DummyDlg()
        {
            // bring console app to the front
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
                return;
            System.Windows.Forms.Form form = new System.Windows.Forms.Form();
            form.Visible = false;
            #region hide dialog box
            // We don't need dialog box at all, so hide it in different ways
            // just in case we couldn't hid one in the first way
            form.MinimizeBox = true;
            // A zero size and an off-screen location keep the form from being seen during the
            // moment it is shown.
            form.Size = new System.Drawing.Size( 0, 0 );
            form.Location = new System.Drawing.Point( 10000, 10000 );
            #endregion
            form.Show();
            form.Close();
        }

        private static void logVersion()
        {
            // This instance is used only to query the server name and proxy type for the log.
            ZaldaroSurveyService s = new ZaldaroSurveyService();
            // report the version
            LogPolicy.Report( string.Format( "Enterprise SDK version:{0}",
                                typeof( ZaldaroSurveyService ).Assembly.GetName().Version.ToString() ) );
            // report that SDK is connected to
            LogPolicy.Report( string.Format( "Server configuration:{0} ({1})",
                                s.GetServerName(), s.GetProxyType() ) );
        }

        static void Main()
        {
            // Any startup exception is logged by message only and is not rethrown.
            try
            {
                LogPolicy.Report( "Enterprise RPC started (UTC time)." );
                // Version and server details are logged before the listener starts, so they are
                // recorded even if Start throws.
                logVersion();
                m_listener = new TCPServerThread();
                m_listener.Start();
                DummyDlg();
            }
            catch ( Exception ex )
            {
                // Serious error!
                LogPolicy.Report( "Abnormal Termination: " + ex.Message );
            }
        }
    }
}
