/*
 * Abstract session tied to one device identifier that tracks a status and raises two events: one
 * with no arguments when the status changes, and one carrying a string of real-time data.
 * Subclasses write _Status, call the protected Fire methods to notify listeners, and implement
 * Close.
 */
using System;

namespace Zaldaro.SurveyServices.Access
{
    public abstract class RealTimeSession : IDisposable
    {
        public enum SessionStatus { Created, Starting, Started, Closing, Closed};

        public delegate void StatusChangedDelegate();
        public delegate void RealTimeDataDelegate(string RTData);

        public event StatusChangedDelegate OnStatusChanged;
        public event RealTimeDataDelegate OnRealTimeData;

        /// <summary>
        /// No constructor sets it, so it starts at Created, the enum's zero value, until a subclass
        /// changes it.
        /// </summary>
        protected SessionStatus _Status;

        protected string _DeviceGUID;
       
        public string DeviceGUID
        {
            get { return _DeviceGUID; }
        }

        protected void FireStatusChanged()
        {
            if (OnStatusChanged != null)
                OnStatusChanged();
        }
        
        protected void FireRealTimeDataEvent(string RTData)
        {
            if (OnRealTimeData != null)
                OnRealTimeData(RTData);
        }

        public SessionStatus Status
        {
            get { return _Status; }
        }
        
        protected RealTimeSession(string DeviceGUID)
        {
            _DeviceGUID = DeviceGUID;
        }
        
        public abstract void Close();

        #region IDisposable Members
        protected virtual void Dispose(bool Disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
