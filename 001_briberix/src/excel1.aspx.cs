/*
 * Lets a signed-in user pick a spreadsheet definition (an XML file under the configured folder
 * tree), choose actions for its fields and values for its parameters, and then renders the
 * resulting data as a grid, either as HTML or as an Excel download. Page_Load checks the session
 * through BRABEVIOWebCommon and, on the first screen, builds the tree of definitions. Render
 * drives the rest of the work: it loads the chosen definition, builds the option, crosstab and
 * parameter controls, and, once values are posted, applies them and calls LoadExcel. LoadExcel
 * saves the formatter under a Guid in the data folder and redirects with action=showSaved, so the
 * grid is bound on a second request through LoadSavedExcel. The grid event handlers read the same
 * excel formatter, so it must be set before DataBind runs.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using briberix.BRABEVIOComponents;

namespace briberix
{
	public class excel1 : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlInputButton Submit1;
		protected System.Web.UI.HtmlControls.HtmlSelect Select1;
		/// <summary>
		/// Session and connection helper; its Start call in Page_Load must return 1 before User and
		/// OCONN are used by LoadExcel and the control loaders.
		/// </summary>
		protected BRABEVIOWebCommon web;
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		/// <summary>
		/// Set in Render, either from a new definition or from a saved file; the grid handlers
		/// dereference it, so binding without it fails.
		/// </summary>
		private ExcelFormatter excel;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected System.Web.UI.WebControls.PlaceHolder Placeholder2;
		/// <summary>
		/// When true, Render skips base.Render, so only the grid or messages reach the response;
		/// LoadExcel sets it back to false on failure so the form shows again.
		/// </summary>
		bool hideForm;
		/// <summary>
		/// True only after LoadSavedExcel; it decides whether LoadExcel redirects or binds the
		/// grid.
		/// </summary>
		bool openedInExcel;
		/// <summary>
		/// Guid returned by excel.Save, used in the redirect and in the drill-down links.
		/// </summary>
		Guid id;
		public bool loaded = false;
		/// <summary>
		/// Makes the body of Render run at most once per page instance.
		/// </summary>
		private bool goneThrough = false;
		public String PageTitle= "Custom Spreadsheet";
		public bool stepOne = true;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label3;
		
		/// <summary>
		/// Row limit for LoadExcel; for example, a result of 45001 rows writes a warning and no
		/// grid is rendered.
		/// </summary>
		private int ExcelMax = 45000;

		#region Page Debug, init, and Load routines
		/// <summary>
		/// Writes a red debug line, turning null and empty input into visible markers so they are
		/// not lost in the page.
		/// </summary>
		private void debugWrite(String s)
		{
			if (s == null)
				s = "NULL";
			if (s == "")
				s = "BLANK STRING";
			Response.Write("<span style='color:red;font-size:9'>"+s + "</span><br>");
		}
		#region SYSTEM GENERATED
		private void Page_Load(object sender, System.EventArgs e)
		{
		
			//grab the session id either from the url or from the cookie
			string sessionID = "";
			// The session id comes from the session first, then from the "sid" query value; if
			// neither is present, a message is written and the empty id goes on to web.Start.
			if(Session["brabevio_session"] == null)
			{
				if(Request.QueryString.Get("sid") == null)
					Response.Write("BRABEVIO Session information has been lost.  Please reconfigure your web application.");
				else
					sessionID = Request.QueryString.Get("sid");
			}
			else
				sessionID = Session["brabevio_session"].ToString();
			web = new BRABEVIOWebCommon();

			if(Session["actionStep"]== null)
				Session["actionStep"] = "file";

            // Any result other than 1 sends the parent frame to the login page and ends the
            // response.
            if (web.Start(sessionID) != 1)
            {
                Response.Write("<script language='javascript'>javascript:window.parent.location='/secure/loginSecure.asp'</script>");
                Response.End();
            }

			// Root of the definition tree; each subfolder is one category in the navigation.
			String fileLocation = System.Configuration.ConfigurationSettings.AppSettings.Get("spreadsheetlocation");

			// Get the files
			DirectoryInfo di = new DirectoryInfo(fileLocation);
			DirectoryInfo[] dirs = null;
			// A missing root writes a warning and ends the response, so dirs is not null in the
			// code below.
			try{
				dirs = di.GetDirectories();			
			}
			catch(DirectoryNotFoundException){
				Response.Write("<span style='color:red'><b>WARNING!<br><span style='color:#94ACC2; font-family:Courier New'>"+fileLocation+" </span><span style='color:#94ACC2'>Is not a valid path</b>.<br>  Please change the web.config to point to the current location of your BRABEVIO Advanced SpreadSheet Definition Files</span><br>");
				Response.End();
			} 
			//fill the dropdown
			Label1.Text = "Select a Spreadsheet : ";

			// Hidden by default; loadRelavantCustomControls and CreateCrossTabWizard make these
			// labels visible when they have content.
			Label2.Visible = false;
			this.Label3.Visible = false;

			//check to see what step they are on
			if((Select1.Value == "" || Select1.Value==null)){
				//Initialize Dropdown on first screen
				if(Request.QueryString["defFile"] == null)
				{
					// Create the navigation section
					Control c = LoadControl("BRABEVIOComponents/BRABEVIOTreeView.ascx");
					BRABEVIOTreeView cttv = (BRABEVIOTreeView)c;
					foreach(DirectoryInfo dir in dirs)
					{
						// Empty folders get no tree node, and underscores in folder names are
						// shown as spaces.
						FileInfo[] spreadsheetFiles = dir.GetFiles();
						if(spreadsheetFiles.Length > 0)
						{
							BRABEVIOTreeItem spreadsheetFolder = cttv.AddTreeNode(dir.Name.Replace("_"," "));
							foreach(FileInfo spreadsheet in spreadsheetFiles){
								// Only .xml files are considered, and any file for which
								// GetXMLName returns an empty name is left out.
								if(spreadsheet.Extension.ToLower() == ".xml")
								{
									String excelName = ExcelFormatter.GetXMLName(dir.FullName + "\\" + spreadsheet.Name);
									if(excelName != "")
									{
										// The link carries the file name up to its first dot and
										// the folder name; for example, "Sales.v2.xml" in
										// "North_Region" gives defFile=Sales&fname=North_Region,
										// which Render uses to rebuild the path.
										spreadsheetFolder.AddSubNode(excelName,"?defFile="+spreadsheet.Name.Split(".".ToCharArray())[0] + "&fname=" + dir.Name);
										ListItem li = new ListItem(excelName,spreadsheet.Name.Split(".".ToCharArray())[0]);
										Select1.Items.Add(li);
									}
								}
							}								
						}
					}
					// The dropdown is filled but hidden; the tree is the visible navigation on
					// this screen.
					Select1.Visible = false;
					Submit1.Visible = false;
					Label1.Visible = false;
					cttv.FormName = "Form1.";
					PlaceHolder1.Controls.Add(cttv);
					Select1.Attributes.Add("onChange","showSSDescription(this)");
				}
			}			
		}
		
		#region Web Form Designer generated code
		/// <summary>
		/// Raises OnInit event
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected override void OnInit(EventArgs e)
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
			this.DataGrid1.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.DataGrid1_ItemCreated);
			this.DataGrid1.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.DataGrid1_ItemDataBound);
			this.Select1.ServerChange += new System.EventHandler(this.Select1_ServerChange);
			this.Submit1.ServerClick += new System.EventHandler(this.Submit1_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		#endregion
		#endregion

		#region DataGrid Manipulation
		private void DataGrid1_ItemDataBound(object sender, DataGridItemEventArgs i)
		{
			// In group-by reports, each non-header first cell becomes a DrillDown.aspx link
			// carrying id and the URL-encoded cell text as key, except the "Run Total" row, which
			// is only bolded.
			if (i.Item.ItemType != ListItemType.Header && excel.GroupBy)
			{
				if( i.Item.Cells[0].Text == "Run Total")
					i.Item.Cells[0].Text = "<B>Run Total</B>";
				else
				{
					i.Item.Cells[0].Style.Add("text-decoration","none");
					i.Item.Cells[0].Attributes.Add("align","left");
					i.Item.Cells[0].Style.Add("color","#00156C");
					i.Item.Cells[0].Text = "<a href='" + Request.Url.GetLeftPart(UriPartial.Path).Replace("excel1.aspx", "DrillDown.aspx") + "?action=showDrillDown&id="+id+"&key="+HttpUtility.UrlEncode(i.Item.Cells[0].Text)+"' style='text-decoration:none'><B>" + i.Item.Cells[0].Text + "</B></a>";
				}
			}
			
			// Each cell is parsed as a decimal and formatted with its visible field's format in
			// the culture named by "charset"; any failure, such as non-numeric text or a bad
			// culture name, leaves the text as it was.
			for(int z = 0; z < i.Item.Cells.Count;z++)
			{
				//attempted formating
				try{
					String charSetConfig = System.Configuration.ConfigurationSettings.AppSettings.Get("charset");
					CultureInfo c = new CultureInfo(charSetConfig);
					decimal d = Convert.ToDecimal(i.Item.Cells[z].Text);
					i.Item.Cells[z].Text = d.ToString(excel.GetVisibleField(z,false).format, c); 
				}catch(Exception){i.Item.Cells[z].Text = i.Item.Cells[z].Text;}
			}
		}

		private void DataGrid1_ItemCreated(object sender, DataGridItemEventArgs i)
		{
			// The raw header text is the column name; it is used as the key for the friendly name
			// and the add-on text before it is replaced.
			if(i.Item.ItemType == ListItemType.Header){
				TableCellCollection tcCol = i.Item.Cells;
				foreach(TableCell h in tcCol)
					h.Text = excel.GetFriendlyName(h.Text)+"<span style='font-size:8px;color=black;font-color:black;'>"+excel.GetAddOnString(h.Text)+"</span>";
			}
		}
		#endregion

		#region Select1_ServerChange
		private void Select1_ServerChange(object sender, System.EventArgs e)
		{
		}
		#endregion

		
		#region Load Excel
		/// <summary>
		/// Saves the formatter, then either redirects (first pass) or reads the data and renders
		/// the grid straight into the Render writer.
		/// </summary>
		private void LoadExcel(HtmlTextWriter writer)
		{
			bool wasThrough = false;
			ExcelDataReader dataReader = null;
			bool debug = false;
			// Clears the step marker once a report is being produced.
			Session["actionStep"] = "";
			try{
				try{
					// On failure, debug is set before Response.End, because the exception End
					// raises reaches the outer catch, and debug keeps it from writing a second
					// message.
					id = excel.Save(Server.MapPath("data"));
					excel.DrillDownLink = Request.Url.GetLeftPart(UriPartial.Path).Replace("excel1.aspx", "DrillDown.aspx")+"?id="+id.ToString();
				}
				catch(Exception)
				{
					Response.Write("<span style='color:red'><b>WARNING!<br><span style='color:#94ACC2;'> You do not have permissions to create and modify the data folder.  Please modify the permissions for the ASP.Net Process.  By default this runs under LocalComputer/ASPNET</span>");
					debug = true;
					Response.End();
				}
				// First pass: the redirect appends showSaved, the id, the name and the current
				// query, and passes false, then completes the request, so the grid is built on the
				// next request.
				if(!openedInExcel)
				{
                    Response.Redirect(Request.Url.ToString() + "&action=showSaved&id=" + id + "&ssName=" + excel.Name + "&" + Request.QueryString.ToString() + "&sid=" + Session["brabevio_session"].ToString(),false);
                    Context.ApplicationInstance.CompleteRequest();
                    return;
                }
				// A drill-down request passes its key query value to the reader as well.
				if(Request.QueryString.Get("action") != "showDrillDown")
					dataReader = new ExcelDataReader(excel, web.OCONN);
				else
					dataReader = new ExcelDataReader(excel, web.OCONN, Request.QueryString.Get("key"));
                                if (dataReader.RowCount > ExcelMax) {
                                    Response.Write("<br><br><Span style='color:red'><b>The Resulting dataset of " + dataReader.RowCount + " records is too large for Excel to handle.  Please narrow you parameters and try again.</b></span>");
                                    wasThrough= true;
                                }
			}
			catch(Exception e)
			{
				wasThrough = true;
				if(!debug)
					Response.Write("<span style='color:red; font-size:11px; text-decoration:bold'>"+ Server.HtmlEncode(e.Message)+"</span><br><br>");
			}
			// The response is typed as an Excel file when the Accept header mentions ms-excel or
			// oinexcel is present; otherwise the grid goes out as plain HTML. The Guid makes each
			// file name unique.
			if(!wasThrough)
			{
				//check to see if this is legacy or new broswer
				if(Request.Headers.Get("Accept").IndexOf("ms-excel")!=-1 || Request.QueryString.Get("oinexcel") != null )
				{
					//new browswer (excel is accept header)
					Response.ContentType = "application/ms-excel";

					// Also specify a file name for our spreadsheet in our header
					Response.AddHeader("Content-Disposition", "inline;filename=BRABEVIO_WorkBook" + Guid.NewGuid().ToString() + ".xls");
				}

				// Generate our Spreadsheet
				DataGrid1.DataSource = dataReader.bindingObject;
				DataGrid1.DataBind();
				DataGrid1.RenderControl(writer);
			}
			else
				hideForm = false;
		}
		/// <summary>
		/// Parses the id query value as a Guid (a malformed value throws), loads the saved
		/// formatter, and marks it as opened so LoadExcel binds instead of redirecting; deleteTemp
		/// removes the saved file after rendering.
		/// </summary>
		private void LoadSavedExcel(HtmlTextWriter writer)
		{
			Guid orginalName = new Guid( Request.QueryString.Get("id"));
			excel = ExcelFormatter.Load(Server.MapPath("data"), orginalName);
			openedInExcel = true;
			LoadExcel(writer);
			if(Request.QueryString.Get("deleteTemp") != null)
				ExcelFormatter.DeleteSavedFile(Server.MapPath("data"), orginalName);
		}
		#endregion Load Excel

		#region Set Field Values
		/// <summary>
		/// Posted list names are "ctlNN$FIELD_" plus TrueName, where NN counts only the fields that
		/// get a control, in the order ShowFieldOptions adds them. For example, with fields A (no
		/// actions), B (sortable) and C (criteria), B is ctl00 and C is ctl01. A "Condition" choice
		/// also reads TrueName_op and TrueName_val, and each choice is kept in a cookie for a year.
		/// Returns whether any field was posted.
		/// </summary>
		private bool SetFieldValues()
		{
			int cntrl = 0;
			bool found = false;
			for(int i = 0; i<excel.Fields.Count;i++)
			{
			
				ExcelField field = (ExcelField)excel.Fields[i];
				if(field.Sortable || field.Selectable || field.Criteria){
					string temp = "ctl"+cntrl.ToString("00")+"$FIELD_"+field.TrueName;
					if(Request.Form[temp] != null)
					{
						if(Request.Form["ctl"+cntrl.ToString("00")+"$FIELD_"+field.TrueName].Trim() == "Condition")
							field.SetCondition(Request.Form[field.TrueName+"_op"].Trim(), Request.Form[field.TrueName+"_val"]);
						field.SetAction(Request.Form["ctl"+cntrl.ToString("00")+"$FIELD_"+field.TrueName].Trim());
						HttpCookie cookie = new HttpCookie(field.TrueName,Request.Form[temp]);
						cookie.Expires = DateTime.Now.AddDays(365);
						Response.Cookies.Add(cookie);						
						found = true;
					}
					cntrl++;
				}
			}
			return found;
		}
		#endregion Set Field Values

	
		#region Render
		/// <summary>
		/// Raises Render event
		/// </summary>
		/// <param name="writer">HtmlTextWriter</param>
		protected override void Render(HtmlTextWriter writer)
		{
			if(!goneThrough)
			{
				hideForm = false;
				goneThrough = true;
				bool showingSaved = false;
				if(Request.QueryString.Get("action") != null)
				{
					// Saved and drill-down requests go straight to the stored report with the form
					// hidden.
					if(Request.QueryString.Get("action") == "showSaved" || Request.QueryString.Get("action") == "showDrillDown")
					{
						hideForm = true;
						LoadSavedExcel(writer);
						showingSaved = true;
					}
				}
				if(!showingSaved && (Select1.Value != "" || Request.QueryString["defFile"]!= null))
				{
					stepOne = false;
					Select1.Visible = false;
					Label1.Visible = false;
					String step = Session["actionStep"].ToString();
					String ssName="";
					if(Request.QueryString["defFile"] != null)
					{
						ssName = Request.QueryString.Get("defFile");
						String folderName = Request.QueryString.Get("fname");
						String root = System.Configuration.ConfigurationSettings.AppSettings.Get("spreadsheetlocation");
						// The path is root, folder and file; if it resolves outside the root (for
						// example, fname ".."), the request gets a 404.
						ssName = root + "\\"+ folderName+"\\"+ssName;
						// a definition is read from inside the definitions folder only
						if(!Path.GetFullPath(ssName.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(Path.GetFullPath(root.Replace('\\', Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar))
							throw new HttpException(404, "No such spreadsheet definition");
					}
					else
						ssName = Select1.Value;
					// Both sources give a name without an extension, so ".xml" is added here.
					excel = new ExcelFormatter(ssName+".xml");
					PageTitle = excel.Name;
					// The option or wizard controls and the parameter controls are built on every
					// request, so posted names such as ctl00$FIELD_x match what SetFieldValues
					// reads.
					if(excel.CrossTab)
						CreateCrossTabWizard();
					else
						ShowFieldOptions();
					CreateParamaterInput();
					

					// The condition only tests whether anything was posted, and it short-circuits;
					// the body then applies the values. A crosstab with more than three fields
					// reads the wizard instead of the field choices.
					if(setCustomControlValues() || SetFieldValues())
					{
						setCustomControlValues();
						if(excel.CrossTab && excel.Fields.Count>3)
							ReadCrossTabWizard();
						else
							SetFieldValues();
						hideForm = true;
						LoadExcel(writer);
					}

					
				}
				// Without a rendered report, the normal page with its form is drawn.
				if(!hideForm)
					base.Render(writer);
			}
		}


		#endregion Render

		#region cross tab
		/// <summary>
		/// The wizard is shown only when there are more than three fields, and it lists every
		/// field, whatever its flags.
		/// </summary>
		private void CreateCrossTabWizard()
		{
			if(excel.Fields.Count>3)
			{			
				this.Label3.Visible = true;
				Label3.Text = "<span style='color:#336699;font-family:'Verdana';font-size: 10pt;' nowrap>Please use the crosstab wizard below to select your fields.</span>";
				Control c = LoadControl("BRABEVIOComponents/BRABEVIOCrossTabWizard.ascx");
				BRABEVIOCrossTabWizard ect = (BRABEVIOCrossTabWizard)c;
				for(int y = 0; y < excel.Fields.Count;y++)
				{
					ExcelField field = (ExcelField)excel.Fields[y];
					ect.AddField(field.TrueName,field.DisplayName);
					
				}
				PlaceHolder1.Controls.Add(ect);
			}
		}
		private void ReadCrossTabWizard()
		{
			if(Request.Form.Get("xaxis1")!="" && Request.Form.Get("yaxis1")!="" && Request.Form.Get("xaxis2")!="")
			{
				for(int i = 0; i<excel.Fields.Count;i++)
				{
					ExcelField field = (ExcelField)excel.Fields[i];
					// Levels are reset first, so only the fields named in this post hold axis
					// positions; a field named as both xaxis1 and xaxis2 ends at level 2.
					field.xaxisLevel=0;
					field.yaxisLevel=0;
					if(Request.Form.Get("xaxis1") == (field.TrueName))
						field.xaxisLevel=1;
					if(Request.Form.Get("xaxis2") == (field.TrueName))
						field.xaxisLevel=2;
					if(Request.Form.Get("yaxis1") == (field.TrueName))
						field.yaxisLevel=1;
				}
				if(Request.Form.Get("contentCriString") != "")
				{
					// Split on "$$".ToCharArray() splits on each '$', so "Amount$$>$$100" gives
					// ["Amount","",">","","100"]; this is why five parts are required and indexes
					// 2 and 4 are used.
					String[] contenCritaria = (Request.Form.Get("contentCriString")).Split("$$".ToCharArray());
					if(contenCritaria.Length == 5)
					{
						excel.CTContentOperator = contenCritaria[2];
						excel.CTContentValue = contenCritaria[4];
					}
				}
			}
			// The posted function is set on the field at x-axis level 2.
			if(Request.Form.Get("crTabFunction") != null && Request.Form.Get("crTabFunction") != "")
				excel.GetFieldByName(excel.GetXAxisTab(2)).strFunction = Request.Form.Get("crTabFunction");
			if(Request.Form.Get("criString") != "")
			{
				//analyze the critieria string
				String[] allCritieria = Request.Form.Get("criString").Split("^^".ToCharArray());
				for(int j=0;j<allCritieria.Length;j++)
				{
					if(allCritieria[j] != null && allCritieria[j]!="")
					{
						String[] criterion = allCritieria[j].Split("$$".ToCharArray());
						// the field must be one of the report's and the operator one of the comparisons
						if(criterion.Length ==5 && excel.GetFieldByName(criterion[0]) != null && Array.IndexOf(new String[] {"=", "<>", "<", ">", "<=", ">="}, criterion[2]) != -1)
							excel.UserCrossTabCritera += "AND "+excel.GetFieldByName(criterion[0]).TrueName+criterion[2]+"'"+criterion[4].Replace("'", "''")+"' ";						
					}
				}
			}
		}
		#endregion

		#region brabevio custom controls
		/// <summary>
		/// Writes the ID of the dropdown that raised the event into the response.
		/// </summary>
		private void DynControl_SelectedIndexChanged(Object sender, System.EventArgs e)
		{
			DropDownList mydlist =(DropDownList)sender; 
			Response.Write(mydlist.ID);
		}

		private void Selectd_SelectedIndexChanged(Object sender, System.EventArgs e)
		{
			DropDownList mydlist =(DropDownList)sender; 
			Response.Write(mydlist.ID);
		}

		/// <summary>
		/// Loads a user control named "param" plus the parameter name for each custom parameter and
		/// gives it the user and connection. A missing control is reported only with a Debug query
		/// value; any other error is written with its full exception text.
		/// </summary>
		private void loadRelavantCustomControls()
		{
			for(int x = 0; x < excel.CustomControls.Count; x++)
			{
				this.Label2.Visible = true;
				try
				{
					SPParam parm = (SPParam)excel.CustomControls[x];
					Control c2 = LoadControl("BRABEVIOComponents/param"+parm.Name+".ascx");
					BRABEVIOWebControl fSelector = (BRABEVIOWebControl)c2;
					fSelector.BRABEVIOLoad(web.User,web.OCONN);
					this.Placeholder2.Controls.Add(fSelector);
				}
				catch(Exception e)
				{
					if(e.GetType()==typeof(System.IO.FileNotFoundException) || (e is HttpException && ((HttpException)e).GetHttpCode() == 404))
					{
						SPParam parm = (SPParam)excel.CustomControls[x];
						if(Request.QueryString.Get("Debug")!=null)
							Response.Write("<span style='color:black; font-size:12px; text-decoration:bold'><b>"+parm.Name+"</b> : </span><span style='color:green; font-size:11px; text-decoration:bold'>Control not found.</span><br><br>");
					}
					else
					{
						SPParam parm = (SPParam)excel.CustomControls[x];
						Response.Write("<span style='color:black; font-size:12px; text-decoration:bold'><b>"+parm.Name+"</b> : </span><span style='color:red; font-size:11px; text-decoration:bold'>"+e.ToString()+"</span><br><br>");
					}
				}
			}
		}
		/// <summary>
		/// Fills the system parameters first, then sets each custom parameter from the form field
		/// of the same name and keeps it in a year-long cookie. Returns whether any was posted;
		/// errors show only with Debug.
		/// </summary>
		private bool setCustomControlValues()
		{
			bool found = false;
			loadRelavantSystemControls();
			for(int x = 0; x < excel.CustomControls.Count; x++)
			{
				try
				{
					SPParam parm = (SPParam)excel.CustomControls[x];
					if(Request.Form.Get(parm.Name) != null)
					{
						parm.Value = Request.Form.Get(parm.Name);
						HttpCookie cookie = new HttpCookie(parm.Name,Request.Form.Get(parm.Name));
						cookie.Expires = DateTime.Now.AddDays(365);
						Response.Cookies.Add(cookie);
						found = true;
					}
				}
				catch(Exception e)
				{
					if(Request.QueryString.Get("Debug")!=null)
					{
						SPParam parm = (SPParam)excel.CustomControls[x];
						Response.Write("<span style='color:black; font-size:12px; text-decoration:bold'><b>"+parm.Name+"</b> : </span><span style='color:red; font-size:11px; text-decoration:bold'>"+e.ToString()+"</span><br><br>");
					}
				}
			}
			return found;
		}
		private void loadRelavantSystemControls()
		{
			for(int x = 0; x < excel.SystemControls.Count; x++)
			{
				SPParam parm = (SPParam)excel.SystemControls[x];
				// Names are matched case-insensitively; other names are left untouched.
				switch(parm.Name.ToLower())
				{
					case "userid":
						try{
							parm.Value = web.User.ID;
						}catch(Exception){
                            Response.Write("<script language='javascript'>javascript:window.parent.location='/secure/loginSecure.asp'</script>");
							Response.End();
                        }
						break;						
					case "groupid":
						parm.Value = web.User.groupID;
						break;
					case "accountlength":
						parm.Value = web.User.accountLength;
						break;
						
				}
			}
		}
		#endregion

		#region Show Filed Options
		/// <summary>
		/// Adds one custom_select per field that has any action, with list ID "FIELD_" plus
		/// TrueName. Its options depend on the field's flags, and the cookie from a previous post
		/// preselects them. This order is the one SetFieldValues counts.
		/// </summary>
		private void ShowFieldOptions()
		{
			Session["actionStep"] = "fields";
			//start loading fields
			for(int i = 0; i<excel.Fields.Count;i++)
			{
				this.Label3.Visible = true;
				ExcelField field = (ExcelField)excel.Fields[i];
				if(field.Sortable || field.Selectable || field.Criteria){
					Control c = LoadControl("custom_select.ascx");
					custom_select tmpCS = (custom_select)c;
					DropDownList mydlist = new DropDownList();
					tmpCS.setTitle("TEST");

					tmpCS.CurSelect1.ID = "FIELD_"+field.TrueName;
					tmpCS.CurSelect1.Items.Clear();
					
					tmpCS.DIV1.InnerHtml = "<B>"+field.DisplayName+"</B>";
					if(field.DrillDown){
						tmpCS.DIV1.InnerHtml += "<i><span style='color:E0DFE3;font-size:9px'> * Drilldown Only</span></i>";
					}

					// The option texts are both posted to SetAction and compared against cookies,
					// so they must stay identical in both places.
					tmpCS.CurSelect1.Items.Add ("--Select--");

					if(field.Selectable)
					{
						ListItem tmpLI = new ListItem("Hide");
						if(Request.Cookies[field.TrueName] != null && Request.Cookies[field.TrueName].Value =="Hide")
							tmpLI.Selected = true;
						tmpCS.CurSelect1.Items.Add(tmpLI);
					}
					if(field.Sortable)
					{
						ListItem tmpLI = new ListItem("Sort Ascending");
						if(Request.Cookies[field.TrueName] != null && Request.Cookies[field.TrueName].Value =="Sort Ascending")
							tmpLI.Selected = true;
						tmpCS.CurSelect1.Items.Add(tmpLI);
						tmpLI = new ListItem("Sort Desending");
						if(Request.Cookies[field.TrueName] != null && Request.Cookies[field.TrueName].Value =="Sort Desending")
							tmpLI.Selected = true;
						tmpCS.CurSelect1.Items.Add(tmpLI);
					}
					if(field.Criteria)
					{
						ListItem tmpLI = new ListItem("Condition");
						// setCID gets TrueName; SetFieldValues reads the condition inputs as
						// TrueName_op and TrueName_val.
						tmpCS.criteria = true;
						tmpCS.setCID(field.TrueName);
						if(Request.Cookies[field.TrueName] != null && Request.Cookies[field.TrueName].Value =="Condition")
							tmpLI.Selected = true;
						tmpCS.CurSelect1.Items.Add(tmpLI);
					}
					PlaceHolder1.Controls.Add(tmpCS);
				}
			}
		}
		#endregion

		#region Create Parameter Input
		private void CreateParamaterInput()
		{
			// Session.Add replaces the "fields" step set just before with "params".
			Session.Add("actionStep","params");
			loadRelavantCustomControls();
		}
		#endregion
		
		private void Submit1_ServerClick(object sender, System.EventArgs e)
		{

		}

	}
}
