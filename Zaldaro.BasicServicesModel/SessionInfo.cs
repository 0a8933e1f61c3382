/*
 * Pair of a user name and a ServiceType, set only in the constructor and exposed read-only.
 */
namespace Zaldaro.BasicServicesModel
{
    public class SessionInfo
    {
        private string _Username;
        private ServiceType _ServiceType;

        public SessionInfo(string Username, ServiceType ServiceType)
        {
            _Username = Username;
            _ServiceType = ServiceType;
        }

        public string Username
        {
            get { return _Username; }
        }

        public ServiceType ServiceType
        {
            get { return _ServiceType; }
        }
    }
}
