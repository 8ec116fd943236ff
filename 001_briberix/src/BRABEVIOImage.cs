/*
 * Serves a JPEG named by the img query value from the page's own folder and returns 404 for any
 * path that resolves outside it. The file is deleted once it has been sent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Data.SqlClient;

namespace briberix
{
	/// <summary>
	/// Summary description for BRABEVIOImage.
	/// </summary>
	public class BRABEVIOImage : System.Web.UI.Page
	{
		

		private void Page_Load(object sender, System.EventArgs e)
		{
			string imgPath = Path.GetFullPath(Server.MapPath(Request.QueryString.Get("img") + ".jpg"));
			if(!IsInsideFolder(imgPath, Server.MapPath(".")))
			{
				Response.StatusCode = 404;
				return;
			}
			Bitmap img =new Bitmap(imgPath);
					
			Response.ContentType = "image/jpeg";
			
			img.Save(Response.OutputStream,System.Drawing.Imaging.ImageFormat.Jpeg);
			// The Bitmap keeps its file locked until disposed, so it must be disposed before the
			// delete. A failed delete is ignored.
			img.Dispose();
			try
			{
				File.Delete(imgPath);
			}
			catch(Exception)
			{
			}
		}

		private static bool IsInsideFolder(string fullPath, string folder)
		{
			string baseDir = Path.GetFullPath(folder);
			// The trailing separator and the strictly-longer test keep a sibling folder such as
			// "images2" from passing as inside "images". The folder itself also fails the test,
			// and letter case is ignored.
			if(!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;
			return fullPath.Length > baseDir.Length
				&& string.Compare(fullPath, 0, baseDir, 0, baseDir.Length, true) == 0;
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
