/*
 * A user control pairing a bold title in DIV1 with the dropdown CurSelect1. The host sets the
 * title and the client-side change handler after the control is created.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace briberix
{
	/// <summary>
	///		Summary description for custom_select.
	/// </summary>
	public class custom_select : System.Web.UI.UserControl
	{
		public System.Web.UI.HtmlControls.HtmlSelect CurSelect1;
		public System.Web.UI.HtmlControls.HtmlGenericControl DIV1;

		public bool criteria = false;
		public string cID = "";
		public string visibility = "hidden";

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		public void setTitle(string s)
		{
			this.DIV1.InnerHtml = "<b>" + s + "</b>";
			this.CurSelect1.ID = s;
		}

		public void setCID(string tcID)
		{
			cID = tcID;
			// The handler name is built from cID, so setCID("Acct") makes the dropdown call
			// showAcct(this) when it changes.
			this.CurSelect1.Attributes.Add("onChange","show" + cID + "(this);");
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
