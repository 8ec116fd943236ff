/*
 * A user control whose Select1 dropdown can be filled from a stored procedure keyed by a user's
 * ID, with one item per account code level showing its description and length. The caller supplies
 * the user and an open connection.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace briberix
{
	/// <summary>
	///		Summary description for BRABEVIOAccountCodeDropDown.
	/// </summary>
	public class AccountCodeDropDown : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlSelect Select1;
		
		public BRABEVIOUser User;
		public SqlConnection oConn;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div1;

		private void Page_Load(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Runs the parmRateCode.asp page one folder up and inserts that page's output into the
		/// current response at this point.
		/// </summary>
		public void TestExecute()
		{
			Server.Execute("../parmRateCode.asp");
		}

		/// <summary>
		/// Passes the user's ID to the stored procedure, or an empty string when ID is null, and
		/// adds one text item per row, such as "Client, Length 4". The connection must already be
		/// open and must have no other active reader.
		/// </summary>
		private void FillSelect(BRABEVIOUser user, SqlConnection oconn)
		{
			string sSQL = "EXEC BRABEVIOSp_User_AccountCodeStructure @UserID";
			SqlCommand cmd = oconn.CreateCommand();
			
			cmd.CommandText	= sSQL;
			cmd.Parameters.Add(new SqlParameter("@UserID", user.ID == null ? "" : user.ID));
			SqlDataReader dr = cmd.ExecuteReader();
			
			while(dr.Read())
			{
				Server.Execute("../parmRateCode.asp");
				
				Select1.Items.Add(dr["AccountDescription"] + ", Length " + dr["AccountLength"]);
			}			
			dr.Close();
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
