/*
 * Opens the SQL Server connection and loads the session's user. Start calls Connect, which gets a
 * connection string from a COM component, rewrites it for SqlConnection with VBtoNetDSN and opens
 * OCONN. It then builds a BRABEVIOUser on that connection. Start returns 1 for a loaded user, 15
 * when no user matches the session and 16 when the connection is not open.
 */
using System;
using System.Web.UI; 
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace briberix
{
	public class BRABEVIOWebCommon
	{	
		public SqlConnection OCONN = null;		
		public BRABEVIOUser User = null;
		public string DSN;
		///<summary>
		/// builds the connection string through the COM component and connects
		/// </summary>
		public bool Connect()
		{
			COMClassInstance webDSN = new COMClassInstance("BRABEVIOAdminLib.CWebDSN");					

			string dsn =(string)webDSN.InvokeMember("BuildConnectionString",new object[] {"BRABEVIOServer"}); 
			return Connect(dsn);
		}
		public bool Connect(string dsn)
		{	
			DSN = VBtoNetDSN(dsn);
			OCONN = new SqlConnection(DSN);
			OCONN.Open();
			if(OCONN.State != System.Data.ConnectionState.Open) return false;
			return true;			
		}
		///<summary>
		/// gets the connection string from the VB dsn connection
		/// </summary>
		/// <param name="dsn"></param>
		public string VBtoNetDSN(string dsn)
		{					
			
			// Renames dsn to Data Source, maps Trusted_Connection=yes to Integrated Security=SSPI,
			// drops Provider and other trusted values, and turns a (local) server into localhost.
			// It then swaps the server entry with the last entry.
			// "Provider=X;Server=(local);Database=D;Trusted_Connection=yes" becomes ";Integrated
			// Security=SSPI;Database=D;server=localhost".
			string[] dsnSplit = dsn.Split(";".ToCharArray());
			int loc2 = 0;
			for(int i = 0; i < dsnSplit.Length; i++)
			{
				string[] pDsn = dsnSplit[i].Split("=".ToCharArray());
				switch(pDsn[0].ToLower().Trim())
				{
					case "dsn":
						pDsn[0] = "Data Source";						
						break;
					case "trusted_connection":						
						if(pDsn[1].ToLower().Trim() == "yes")
						{
							pDsn[0] = "Integrated Security";
							pDsn[1] = "SSPI";
						}
						else
						{
							pDsn[0] = "";
							pDsn[1] = "";
						}
						break;
					case "provider":
						pDsn[0] = "";
						pDsn[1] = "";
						break;
					case "server":
						loc2 = i;
						pDsn[0] = "server";
						if(pDsn[1].ToLower().Trim() == "(local)")
							pDsn[1] = "localhost";						
						break;
				}
				// Entries blanked above become empty segments. With no server entry, loc2 stays 0,
				// so the first and last entries are swapped instead.
				if(pDsn[0] != "" && pDsn[1] != "")
					dsnSplit[i] = string.Join("=",pDsn);					
				else
					dsnSplit[i] = "";					
			}
			string temp = dsnSplit[dsnSplit.Length - 1];
			dsnSplit[dsnSplit.Length - 1] = dsnSplit[loc2];
			dsnSplit[loc2] = temp;

			return string.Join(";",dsnSplit);
		}

		
		/// <summary>
		/// disconnect the database connection
		/// </summary>
		public bool Disconnect()
		{
			OCONN.Close();
			return true;
		}

		public int Start(string sessionID)
		{
			if(Connect())
			{	
				// Next, we start the user session...
				User = new BRABEVIOUser(sessionID,OCONN);
				if(User.Loaded)
					return(1);
				else 	return(15);
			}			
			else		return(16);
		}			
	}
}
