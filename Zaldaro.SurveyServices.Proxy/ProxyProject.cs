/*
 * Plain data record naming a project, with its project ID and inbox ID.
 */
namespace Zaldaro.SurveyServices.Proxy
{
	public class ProxyProject
	{
		public string Name;
		public ulong ProjectID;
		public ulong ProjectInboxID;
	}
}
