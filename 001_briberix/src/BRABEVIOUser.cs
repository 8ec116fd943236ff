/*
 * Looks up the user whose row carries the given session ID, joined to the user-to-group table, and
 * keeps the user and group IDs.
 */
using System.Web.UI; 
using System.Data.SqlClient;
namespace briberix
{
	public class BRABEVIOUser	
	{
		/// <summary>
		/// if user is loaded or not
		/// </summary>
		public bool Loaded = false;
		
		/// <summary>
		/// the user id
		/// </summary>
		public string ID = "admin";
		
		/// <summary>
		/// the length of the account code 
		/// </summary>
		public string accountLength = "4";

		/// <summary>
		/// the group ID
		/// </summary>
		public string groupID = "admin";
		/// <summary>
		///  also initializes the user
		/// </summary>
		/// <param name="SessionID"></param>
		public BRABEVIOUser(string SessionID,SqlConnection conn)
		{
			SqlCommand cmd = conn.CreateCommand();			
			cmd.CommandText = "SELECT * FROM BRABEVIOUser inner join BRABEVIOUserToUserGroup on BRABEVIOUser.UserID = BRABEVIOUserToUserGroup.UserID where SessionID = @SessionID";
			cmd.Parameters.Add(new SqlParameter("@SessionID", SessionID == null ? "" : SessionID));
			SqlDataReader dr = cmd.ExecuteReader();
			// Only the first matching row is used. With no row, Loaded stays false and the "admin"
			// defaults remain. accountLength is never read from the row.
			if(dr.Read()) 
			{	
				ID = dr["UserID"].ToString();
				groupID = dr["GroupID"].ToString();
				Loaded = true;			
			}
			dr.Close();
		}
	}
}
