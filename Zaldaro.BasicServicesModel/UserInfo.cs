/*
 * Settable record of a user's company, login, role, names and a LoggedServices byte.
 */
namespace Zaldaro.BasicServicesModel
{
    public class UserInfo
    {
        public string Company { get; set; }
        public string Login { get; set; }
        public string Role { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public byte LoggedServices { get; set; }
    }
}
