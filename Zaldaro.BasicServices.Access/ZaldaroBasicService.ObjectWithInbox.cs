/*
 * Implements the IObjectWithInbox side of the service: it presents itself as an object named after
 * the company, with the company inbox as its inbox and no sub-objects. Sub-object events are kept
 * in private delegates that derived classes raise through the protected Fire methods. The
 * remaining members report details of the session proxy when it implements IProxyInformation.
 */
using System;
using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.Proxy;
using System.Runtime.CompilerServices;

namespace Zaldaro.BasicServices.Access
{
    /// <summary>
    /// Zaldaro services API.
    /// </summary>
    public partial class ZaldaroBasicService
    {
        private SubObjectAddedDelegate _SubObjectAdded;
        private SubObjectRemovedDelegate _SubObjectRemoved;

        /// <summary>
        /// GetSessionIDIfLogged is called only so that reading this while logged out throws
        /// NotLoggedException; the ID itself is discarded.
        /// </summary>
        public virtual string Name
        { get { GetSessionIDIfLogged(); return CompanyInbox.Name; } }

        public virtual Inbox ObjectInbox
        { get { GetSessionIDIfLogged(); return CompanyInbox; } }

        public event SubObjectAddedDelegate SubObjectAdded
        {
            // Synchronized on an instance accessor locks the service object, so subscribing and
            // unsubscribing are serialized with each other.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                _SubObjectAdded += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                _SubObjectAdded -= value;
            }
        }

        public event SubObjectRemovedDelegate SubObjectRemoved
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                _SubObjectRemoved += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                _SubObjectRemoved -= value;
            }
        }

        /// <summary>
        /// Virtual so derived services can return real sub-objects; here the result is always an
        /// empty array.
        /// </summary>
        public virtual IObjectWithInbox[] GetSubObjects()
        {
            return new IObjectWithInbox[0];
        }

        protected void FireSubObjectAdded(IObjectWithInbox ObjectWithInbox)
        {
            if (_SubObjectAdded != null)
                _SubObjectAdded(ObjectWithInbox);
        }

        protected void FireSubObjectRemoved(IObjectWithInbox ObjectWithInbox)
        {
            if (_SubObjectRemoved != null)
                _SubObjectRemoved(ObjectWithInbox);
        }

        public Proxy.IProxyInformation GetProxyInformation()
        {
            // Returns null when the session proxy does not implement IProxyInformation.
            return _SessionProxy as Proxy.IProxyInformation;
        }

        public string GetServerName()
        {
            // Stays String.Empty when the proxy offers no information.
            String s = String.Empty;
            Proxy.IProxyInformation pi = _SessionProxy as Proxy.IProxyInformation;
            if (pi != null)
                s = pi.GetServerName();
            return s;
        }

        public string GetProxyType()
        {
            String s = String.Empty;
            Proxy.IProxyInformation pi = _SessionProxy as Proxy.IProxyInformation;
            if (pi != null)
                s = pi.GetProxyType();
            return s;
        }
    }

}
