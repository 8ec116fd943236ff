/*
 * Stores the query value s in Session["brabevio_session"] after echoing it HTML-encoded together
 * with the session ID. It then redirects to graph.aspx when a graph parameter exists, and to
 * excel1.aspx otherwise.
 */
namespace briberix
{
	using System;
	using System.Web;

	/// <summary>
	/// Summary description for WebForm1.
	/// </summary>
	public class WebForm1 : System.Web.UI.Page
	{
		

		private void Page_Load(object sender, System.EventArgs e)
		{         
            Response.Write("Header : " + Server.HtmlEncode(Request.QueryString.Get("s")));
            Response.Write("<BR>session : " + Session.SessionID);
            Session["brabevio_session"] = Request.QueryString.Get("s");
            // Only the presence of graph is tested; its value is ignored.
            if (Request.QueryString["graph"] != null)
                Response.Redirect("graph.aspx", false);
            else
                Response.Redirect("excel1.aspx", false);
            // Redirect was passed false, so no abort exception ends the page; CompleteRequest
            // skips the rest of the pipeline instead.
            Context.ApplicationInstance.CompleteRequest();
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
