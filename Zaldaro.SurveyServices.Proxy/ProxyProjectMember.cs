/*
 * Plain data record that pairs a project member's login with an inbox ID.
 */
namespace Zaldaro.SurveyServices.Proxy
{
	public class ProxyProjectMember
	{
		public string UserLogin;
		public ulong InboxID;
	}
}
