using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

/// <summary>
/// Process-wide log sink. The file is opened once in the static constructor, and every Report call
/// appends one timestamped line to it.
/// </summary>
internal static class LogPolicy
{
    /// <summary>
    /// This stays null when the static constructor fails, and Report then drops every message.
    /// </summary>
    static StreamWriter m_logFile;

    /// <summary>
    /// Picks the log directory. On Windows CE it is the assembly's own folder. Elsewhere it is
    /// under the user's application data folder, as a per-install subfolder when the assembly sits
    /// below "\tpsdata\EnterpriseRPC".
    /// </summary>
    private static string getRootDir()
    {
        string rootDir = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName );
        if (Environment.OSVersion.Platform == PlatformID.WinCE)
            return rootDir;
        string appDir = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
        // rootDir = C:\Documents and Settings\<UserName>\Application Data\EnterpriseSDK\EnterpriseRPC
        // check 'tpsdata' not to mix with service path as we create logs directly in the service dir
        int i = rootDir.LastIndexOf( @"\tpsdata\EnterpriseRPC", StringComparison.OrdinalIgnoreCase );
        if (i != -1)
        {
            // Searching from i - 1 finds the separator in front of the folder that precedes
            // "tpsdata". With no such separator, the plain application data folder is used.
            int iTps = rootDir.LastIndexOf( '\\', i - 1 );
            if (iTps != -1)
                return appDir + rootDir.Substring( iTps, i - iTps ) + "\\EnterpriseRPC";
        }
        return appDir;
    }
    /// <summary>
    /// Failures are swallowed so that a missing or locked log never throws a
    /// TypeInitializationException into callers.
    /// </summary>
    static LogPolicy()
    {
        try
        {
            string path = getRootDir();
            if (!Directory.Exists( path ))
                Directory.CreateDirectory( path );
            // CreateText truncates, so each process start begins a fresh rpcLog.txt.
            m_logFile = File.CreateText( Path.Combine( path, "rpcLog.txt" ) );
            m_logFile.AutoFlush = true; // otherwise IO is biased towards file modify operations and notepad.exe shows no evolution...
        }
        catch (Exception )
        {
        }
    }
    public static void Report( string Message )
    {
        // The "u" format gives a sortable UTC stamp ending in "Z".
        Message = String.Format( "{0:u}: ", DateTime.UtcNow ) + Message;
        if (m_logFile != null)
        {
            // The lock keeps lines written from pool threads and event handlers from interleaving.
            lock (m_logFile)
            {
                m_logFile.WriteLine( Message );
            }
        }
    }
}
