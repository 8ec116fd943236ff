using System.Configuration;

namespace BRABEVIOAdminLib
{
	/// <summary>
	/// Stand-in for the BRABEVIOAdminLib COM component's CWebDSN class (not the component itself):
	/// the connection string of a server is the appSettings entry named after it, in the VB form
	/// (Provider=...;Server=...;Database=...;UID=...;PWD=...).
	/// </summary>
	public class CWebDSN
	{
		public string BuildConnectionString(string serverName)
		{
			return ConfigurationManager.AppSettings[serverName];
		}
	}
}
