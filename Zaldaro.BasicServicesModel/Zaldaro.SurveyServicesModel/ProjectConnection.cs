/*
 * Immutable link of one user session, one device and one project, set once in the constructor and
 * exposed only through getters. Nothing is checked, so any of the three can be null, and the
 * getters return what was passed in.
 */
using Zaldaro.BasicServicesModel;

namespace Zaldaro.SurveyServicesModel
{
    public class ProjectConnection
    {
        private SessionInfo _UserSession;
        private DeviceInfo _ConnectedDevice;
        private Project _ConnectedProject;

        public SessionInfo UserSession   
        {
            get
            {
                return _UserSession;
            }
        }

        public Project ConnectedProject
        {
            get
            {
                return _ConnectedProject;
            }
        }

        public DeviceInfo ConnectedDevice
        {
            get
            {
                return _ConnectedDevice;
            }
        }

        public ProjectConnection(SessionInfo UserSession, DeviceInfo ConnectedDevice, Project ConnectedProject)
        {
            _UserSession = UserSession;
            _ConnectedDevice = ConnectedDevice;
            _ConnectedProject = ConnectedProject;
        }
    }
}
