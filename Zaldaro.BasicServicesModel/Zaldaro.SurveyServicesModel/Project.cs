/*
 * Abstract base for a named project with a numeric ID, both set at construction, that subclasses
 * complete by supplying its members and its inbox. It adapts these to IObjectWithInbox:
 * ObjectInbox returns ProjectInbox and GetSubObjects returns GetMembers, so a project's
 * sub-objects are its members. Member and sub-object events are raised only through the protected
 * Fire methods, which subclasses call. Disposal follows the standard pattern, with the finalizer
 * calling Dispose(false) and Dispose() calling Dispose(true).
 */
using System;

using Zaldaro.BasicServicesModel;

namespace Zaldaro.SurveyServicesModel
{
    public abstract class Project : IObjectWithInbox, IDisposable
    {

        #region Abstract methods
        public abstract ProjectMember[] GetMembers();

        public abstract Inbox ProjectInbox
        {
            get;
        }
        #endregion

        #region Event handling
        public delegate void UserAddedToProjectDelegate(ProjectMember Member);
        public delegate void UserRemovedFromProjectDelegate(ProjectMember Member);

        public event UserAddedToProjectDelegate UserAddedToProject;
        public event UserRemovedFromProjectDelegate UserRemovedFromProject;
        #endregion

        #region Internal variables and properties
        /// <summary>
        /// Protected, so a subclass may change the name later; the ID below is private and cannot
        /// change after construction.
        /// </summary>
        protected string _Name;

        public string Name
        {
            get
            {
                return _Name;
            }
        }

        private ulong _ProjectID;

        public ulong ProjectID
        {
            get
            {
                return _ProjectID;
            }
        }
        #endregion

        #region IObjectWithInbox Members

        public event SubObjectAddedDelegate SubObjectAdded;
        public event SubObjectRemovedDelegate SubObjectRemoved;
 
        public Inbox ObjectInbox
        {
            get 
            {
                return ProjectInbox;
            }
        }

        public IObjectWithInbox[] GetSubObjects()
        {
            // The ProjectMember array converts to IObjectWithInbox[] by array covariance, so
            // storing a non-member object into the returned array throws
            // ArrayTypeMismatchException.
            return GetMembers();
        }
 
        protected void FireSubObjectAdded(IObjectWithInbox ObjectWithInbox)
        {
            if (SubObjectAdded != null)
                SubObjectAdded(ObjectWithInbox);
        }

        protected void FireSubObjectRemoved(IObjectWithInbox ObjectWithInbox)
        {
            if (SubObjectRemoved != null)
                SubObjectRemoved(ObjectWithInbox);
        }
        #endregion

        public override string ToString()
        {
            // Returns null if the project was constructed with a null name.
            return _Name;
        }

        protected void FireUserAddedToProject(ProjectMember Member)
        {
            if (UserAddedToProject != null)
                UserAddedToProject(Member);
        }

        protected void FireUserRemovedFromProject(ProjectMember Member)
        {
            if (UserRemovedFromProject != null)
                UserRemovedFromProject(Member);
        }


        #region IDisposable Members
        protected virtual void Dispose(bool Disposing)
        {
        }

        ~Project()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running Dispose(false) again after an explicit Dispose.
            System.GC.SuppressFinalize(this);
        }
        #endregion

        #region constructors
        protected Project(string Name, ulong ProjectID)
        {
            _Name = Name;
            _ProjectID = ProjectID;
        }
        #endregion
    }
}
