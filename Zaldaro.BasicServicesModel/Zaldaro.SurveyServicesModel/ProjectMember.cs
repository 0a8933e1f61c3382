/*
 * Abstract project participant identified by a login string set at construction, which both Name
 * and UserLogin return. Subclasses supply UserInbox, which ObjectInbox forwards for
 * IObjectWithInbox; the member is a leaf, since GetSubObjects reports no children.
 */
using Zaldaro.BasicServicesModel;

namespace Zaldaro.SurveyServicesModel
{
    public abstract class ProjectMember : IObjectWithInbox
    {
        private string _UserLogin;

        #region IObjectWithInbox Members

        public event SubObjectAddedDelegate SubObjectAdded;

        public event SubObjectRemovedDelegate SubObjectRemoved;
 
        public abstract Inbox UserInbox
        {
            get;
        }

        public string Name
        {
            get 
            {
                return _UserLogin;
            }
        }

        public Inbox ObjectInbox
        {
            get 
            {
                return UserInbox;
            }
        }
        
        public IObjectWithInbox[] GetSubObjects()
        {
            // A new empty array on every call, so callers can iterate the result without a null
            // check.
            return new IObjectWithInbox[]{};
        }

        #endregion

        public string UserLogin
        {
            get
            {
                return _UserLogin;
            }
        }

        #region constructors
        protected ProjectMember(string userLogin)
        {
            _UserLogin = userLogin;
        }
        #endregion

    }

}
