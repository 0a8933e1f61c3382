/*
 * Client-side handle for a real-time session with one device, identified by its GUID. The
 * constructor subscribes to the service's survey notifications. Matching data pushes are raised as
 * real-time data events, and status pushes update the status. Detaching happens on a Closed status
 * push or on Dispose; it unsubscribes and clears the service reference, after which Close no
 * longer contacts the server.
 */
using Zaldaro.SurveyServices.Proxy;
using Zaldaro.BasicServicesModel;

namespace Zaldaro.SurveyServices.Access
{
    internal class RealTimeSessionImpl : RealTimeSession
    {
        ZaldaroSurveyService _ZaldaroSurveyService = null;

        public RealTimeSessionImpl(ZaldaroSurveyService zaldaroSurveyService, string DeviceGUID): base(DeviceGUID)
        {
            _ZaldaroSurveyService = zaldaroSurveyService;

            _ZaldaroSurveyService.SurveyProxy.OnSurveyNotification += new SurveyNotificationDelegate(SurveyProxy_OnSurveyNotification);
        }

        void SurveyProxy_OnSurveyNotification(SurveyNotification Notification)
        {
            // Non-push notifications and pushes for other devices arrive on the same proxy event,
            // so both are dropped here.
            if (!(Notification is RealTimePushNotification))
            {
                return;
            }

            if ( ((RealTimePushNotification)Notification).DeviceGUID != DeviceGUID)
            {
                return;
            }
            
            if (Notification is RealTimeDataNotification)
            {
                RealTimeDataNotification notif = (RealTimeDataNotification) Notification;

                base.FireRealTimeDataEvent(notif.RealTimeData);
            }
            else if (Notification is RealTimeStatusNotification)
            {
                RealTimeStatusNotification notif = (RealTimeStatusNotification)Notification;
                ChangeStatus( notif.Status );
            }
        }

        protected override void Dispose(bool Disposing)
        {
 	        Detach();
        }

        private object _Locker = new object();

        private void Detach()
        {
            // The lock and null check make detaching idempotent: a Closed push and a later Dispose
            // both call this, and only the first one unsubscribes.
            lock (_Locker)
            {
                if (_ZaldaroSurveyService == null)
                {
                    return;
                }
                _ZaldaroSurveyService.SurveyProxy.OnSurveyNotification -= new SurveyNotificationDelegate(SurveyProxy_OnSurveyNotification);
                _ZaldaroSurveyService = null;
            }
        }

        private void ChangeStatus(RealTimeSession.SessionStatus status)
        {
            _Status = status;
            // A Closed status detaches before listeners are told, so once this returns the handler
            // is off the proxy event and no further pushes reach this session.
            if (_Status == SessionStatus.Closed)
            {
                Detach();
            }

            base.FireStatusChanged();
        }

        public override void Close()
        {
            ZaldaroSurveyService service = _ZaldaroSurveyService; // null once the Closed push has detached the session
            try
            {
                service?.SurveyProxy.StopRTSession(service.GetSessionIDIfLogged(), _DeviceGUID);
            }
            finally
            {
                service?.NotifySessionTimer();
            }
        }
    }
}
