/*
 * Runs a local TCP accept loop on a background thread that starts one BaseServiceProxy per
 * connected client and stops itself once no client is active. m_StopJob marks both the not-running
 * state and a stop request: Start launches the thread only while it is set, Stop sets it and
 * joins, and Job polls it on every pass. Between accept rounds the loop sleeps 200 ms. Every 100
 * passes without a new connection it counts the active proxies, stopping when none remain and
 * otherwise dropping the terminated ones from the list.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using zaldaro_enterprise;
using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Access;

namespace zaldaro_service
{
    public class TCPServerThread: IDisposable
    {
        public bool Data = false;
        protected volatile bool m_StopJob;
        private Thread m_Job;

        public void Dispose()
        {
            Stop();
        }

        public TCPServerThread()
        {
            // Starting in the stopped state lets Start launch the thread and keeps IsTerminated
            // from touching m_Job before it exists.
            m_StopJob = true;
        }

        public void Start()
        {
            if (m_StopJob)
            {
                ThreadStart job = new ThreadStart(Job);
                m_Job = new Thread(job);
                m_StopJob = false;
                m_Job.Start();
            }
        }

        public bool IsTerminated()
        {
          // Join(0) checks whether the thread has exited without blocking.
          return m_StopJob || m_Job.Join(0);
        }

        public void Stop()
        {
            if (!m_StopJob)
            {
              m_StopJob = true;
              // Blocks until Job sees the flag, usually within one 200 ms sleep plus any accept
              // work in progress.
              m_Job.Join();
            }
        }

        protected virtual void Job()
        {
            IPAddress ipAdr = System.Net.IPAddress.Parse("127.0.0.1");
            int port = 62048;
            TcpListener tcpListener= new TcpListener(ipAdr, port);
            try
            {
                tcpListener.Start();
            }
            catch (Exception ex)
            {
                LogPolicy.Report("Unable to start server on 127.0.0.1:62048. " + ex.Message);
                // After a failed start the loop is skipped entirely, and the listener is still
                // stopped at the end.
                m_StopJob = true;
            }
            LinkedList<BaseServiceProxy> service_proxies = new LinkedList<BaseServiceProxy>();
            decimal NoConnectionsDuringPeriod= 0;
            while (!m_StopJob)
            {
                // All pending connections are drained before a quiet pass is counted, and any
                // accept resets the idle counter.
                while (tcpListener.Pending())
                {
                    NoConnectionsDuringPeriod= 0;
                    TcpClient tcpClient = tcpListener.AcceptTcpClient();
                    LogPolicy.Report("Client Connected: " + tcpClient.Client.RemoteEndPoint.ToString());
                    try
                    {
                        service_proxies.AddLast(new BaseServiceProxy(tcpClient));
                        service_proxies.Last.Value.Start();
                    }
                    catch (Exception ex)
                    {
                        LogPolicy.Report("Abnormal Termination: " + ex.Message);
                        // Leaves the draining loop after a failed proxy start, so the remaining
                        // pending clients are accepted on a later pass.
                        break;
                    }
                }

                ++NoConnectionsDuringPeriod;
                // The check fires after 100 passes without a new client. 99 of those passes sleep
                // 200 ms, which is roughly 20 seconds of quiet plus loop overhead.
                if (NoConnectionsDuringPeriod == 100)
                {
                  int active = 0;
                  int terminated = 0;
                  foreach (BaseServiceProxy sp in service_proxies)
                    if (!sp.IsTerminated())
                      ++active;
                    else
                      ++terminated;
                  NoConnectionsDuringPeriod = 0;
                  // This also stops the server when the list is empty, for example when no client
                  // has ever connected.
                  if (active == 0)
                  {
                    m_StopJob = true;
                    LogPolicy.Report("No new clients during past minute. Enterprise RPC stopped.");
                  }
                  else
                    if (terminated > 0)
                    {
                      // The list is rebuilt rather than edited in place because a LinkedList
                      // cannot be modified while it is being enumerated.
                      LinkedList<BaseServiceProxy> active_list = new LinkedList<BaseServiceProxy>();
                      foreach (BaseServiceProxy sp in service_proxies)
                        if (!sp.IsTerminated())
                          active_list.AddLast(sp);
                      service_proxies = active_list;
                    }
                }
                else
                  Thread.Sleep(200);
            }
            tcpListener.Stop();
        }
    }
}
