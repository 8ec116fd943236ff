/*
 * Two-step report page that turns an XML spreadsheet definition into a bar chart. Page_Load checks
 * the session through web.Start and lists the definitions found in the xml folder. Render does the
 * real work: once a definition is chosen it builds an ExcelFormatter, adds field and parameter
 * controls, applies the posted choices, saves the formatter and redirects with action=showSaved.
 * That next request reloads the saved formatter by id, reads the data and draws the chart through
 * pieChart. The fields excel, id, openedInExcel and hideForm carry state between the helpers
 * within one request.
 */
namespace briberix
{
	using System;
	using System.Data;
	using System.IO;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using System.Xml.Xsl;

	/// <summary>
	/// Summary description for Graph definition (steps 1-2)
	/// </summary>
	public class graph : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlInputButton Submit1;
		protected System.Web.UI.HtmlControls.HtmlSelect Select1;
		protected BRABEVIOWebCommon web;
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected System.Web.UI.WebControls.PlaceHolder Placeholder2;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label3;
		public bool loaded=false;
		public bool stepOne			= true;
		/// <summary>
		/// Assigned only in Render, from the chosen xml file or from a saved file; every helper
		/// below reads it, so they must run after that assignment.
		/// </summary>
		private ExcelFormatter excel;
		/// <summary>
		/// When true, Render skips base.Render, so only text already written to Response reaches
		/// the client.
		/// </summary>
		private	bool hideForm=false;
		/// <summary>
		/// Set only by LoadSavedExcel; tells LoadExcel to draw the chart instead of redirecting.
		/// </summary>
		private bool openedInExcel=false;
		private Guid id;
		
		/// <summary>
		/// Row limit: a reader with more rows than this gets an error message instead of a chart.
		/// </summary>
		private int ExcelMax = 45000;

		private void Page_Load(object sender, System.EventArgs e)
		{			
			//define web object
			web = new BRABEVIOWebCommon();
			if (Session["actionStep"]==null)
				Session["actionStep"]="file";
			// web.Start must return 1 for the stored session value; otherwise a script moves the
			// parent window to the login page and Response.End stops this page.
			if (Session["brabevio_session"]!=null && web.Start(Session["brabevio_session"].ToString()) == 1 )
			{}
			else
			{
				Response.Write("<script language='javascript'>javascript:window.parent.location='/secure/loginSecure.asp'</script>");
				Response.End();
			}

			DirectoryInfo dirInfo;
			FileInfo[] fileInfoAry;

			dirInfo = new DirectoryInfo(Server.MapPath("xml"));			
			fileInfoAry = dirInfo.GetFiles();
			Label1.Text = "Select a Spreadsheet : ";	
			Label2.Visible=false;
			Label3.Visible=false;

			// The list is filled only while nothing is selected, so a postback that carries a
			// choice does not rebuild it.
			if (Select1.Value=="" || Select1.Value==null)
			{
				foreach (FileInfo f in fileInfoAry)
				{
					if (f.Extension.ToLower() == ".xml")
					{
						// A file whose name comes back empty is left out of the list, but its
						// description span below is still written.
						string xmlName = ExcelFormatter.GetXMLName(Server.MapPath("xml/" + f.Name));

						if (xmlName !="")
						{
							// The option value is the file name before its first dot, so
							// report.xml gives report, which Render maps back to xml/report.xml.
							System.Web.UI.WebControls.ListItem t=new System.Web.UI.WebControls.ListItem(xmlName, f.Name.Split(".".ToCharArray())[0]);
							Select1.Items.Add(t);
						}
						if (Request.QueryString.Get("action")!="showSaved")
						{
							// Each hidden span uses the option value as its id, keyed for the
							// showSSDescription handler attached below; saved views skip these
							// spans.
							Response.Write("<span  style='visibility:hidden' id=" + f.Name.Split(".".ToCharArray())[0] + " name=" + f.Name.Split(".".ToCharArray())[0] + ">" + ExcelFormatter.GetXMLDescription(Server.MapPath("xml/" + f.Name))+"</span>");
						}
					}
				}							
				Select1.Attributes.Add("onChange", "showSSDescription(this)");
			}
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
			this.DataGrid1.ItemCreated+=new DataGridItemEventHandler(DataGrid1_ItemCreated);
			this.DataGrid1.ItemDataBound+=new DataGridItemEventHandler(DataGrid1_ItemDataBound);
			this.Select1.ServerChange+=new System.EventHandler(this.Select1_ServerChange);
			this.Submit1.ServerClick+=new EventHandler(Submit1_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// In group-by mode the first cell of each data row becomes a bold link to DrillDown.aspx
		/// carrying id and the cell text as key; the Run Total row is only bolded.
		/// </summary>
		private void DataGrid1_ItemDataBound(object sender, DataGridItemEventArgs i)
		{
			if (i.Item.ItemType != ListItemType.Header)
			{
				if (excel.GroupBy)
				{
					if (i.Item.Cells[0].Text=="Run Total")
					{
						i.Item.Cells[0].Text="<B>Run Total</B>";
					}	
					else
					{
						i.Item.Cells[0].Style.Add("text-decoration", "none");
						i.Item.Cells[0].Attributes.Add("align", "left");
						i.Item.Cells[0].Style.Add("color", "#00156C");
						i.Item.Cells[0].Text="<a href='" + Request.Url.GetLeftPart(System.UriPartial.Path).Replace("excel1.aspx","DrillDown.aspx") + "?action=showDrillDown&id=" + id + "&key=" + i.Item.Cells[0].Text + "' style='text-decoration:none'><B>" + i.Item.Cells[0].Text + "</B></a>";
					}	
				}
			}			
		}
		
		private void DataGrid1_ItemCreated(object sender, DataGridItemEventArgs i)
		{
			if  (i.Item.ItemType == ListItemType.Header )
			{
				TableCellCollection cell;
				cell=i.Item.Cells;
				foreach (TableCell tCell in cell)
				{
					// Header text is replaced by the friendly name followed by a small add-on
					// label, both looked up from the original header text.
					tCell.Text= excel.GetFriendlyName(tCell.Text) + "<span style='font-size:8px;color=black;font-color:black;'>" + excel.GetAddOnString(tCell.Text) + "</span>";
				}
			}
		}

		private void Select1_ServerChange(object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// Requires excel to be set. Saves it first to get id; a fresh selection then redirects to
		/// the same URL with action=showSaved, so the chart is drawn by that next request and not
		/// by this post.
		/// </summary>
		private void LoadExcel( HtmlTextWriter writer)
		{
			bool cancel=false;
			ExcelDataReader exRd = null;
			Session["actionStep"]="";

			id = excel.Save(Server.MapPath("data"));

			if (!openedInExcel)
			{
				Response.Redirect(Request.Url.ToString() + "?action=showSaved&id=" + id + "&ssName=" + excel.Name, false);
				Context.ApplicationInstance.CompleteRequest();
				return;
			}

				try 
				{ 
					if (Request.QueryString.Get("action")!="showDrillDown")
						exRd = new ExcelDataReader(excel, web.OCONN);
					else
						exRd = new ExcelDataReader(excel, web.OCONN, Request.QueryString.Get("key"));

				
				if (exRd.RowCount > ExcelMax)
				{
					Response.Write("<br><br><Span style='color:red'><b>The Resulting dataset of " + exRd.RowCount + " records is too large for Excel to handle.  Please narrow you parameters and try again.</b></span>");
					cancel=true;
				}
				}
				catch (Exception err)
				{
					// Any reader failure cancels the chart and shows the encoded message.
					cancel=true;
					Response.Write("<span style='color:red; font-size:11px; text-decoration:bold'>" + Server.HtmlEncode(err.Message) + "</span><br><br>");
				}
			// On cancel the form is rendered again under the messages; otherwise the chart output
			// stands alone.
			if (!cancel)
			{
			// The control is never added to Controls; createBarchart writes its img and map markup
			// straight to Response.
			Control c = LoadControl("pieChart.ascx");
			pieChart piechart=(pieChart)c;
			try 
			{
				// Charts the primary value for each row of the first drill column, keyed by the
				// first drill key, at 800 by 800 and level 1; bindingObject must be a DataView, or
				// the cast throws and its message is printed.
				piechart.createBarchart("", excel.GetPrimaryValue(), excel.GetDrill(1), excel.GetDrillKey(1), excel.Name , 800, 800, (DataView)exRd.bindingObject, id, web.User.ID, 1 );
			}
			catch (Exception e) 
			{ 
				Response.Write(Server.HtmlEncode(e.Message));
			}
			}
			else
				hideForm=false;
		}

		private void LoadSavedExcel( HtmlTextWriter writer)
		{			
			// A missing or malformed id makes the Guid constructor throw here. This local shadows
			// the field, which LoadExcel then sets from Save.
			Guid id = new Guid(Request.QueryString.Get("id"));
			excel = ExcelFormatter.Load(Server.MapPath("data"), id);
			openedInExcel=true;
			LoadExcel(writer);
			if (Request.QueryString.Get("deleteTemp") != null)
				ExcelFormatter.DeleteSavedFile(Server.MapPath("data"), id);
		}

		/// <summary>
		/// Sets and returns cookies for fields
		/// </summary>
		/// <returns></returns>
		private bool SetFieldValues()
		{
			// x counts only the fields that got a custom_select in ShowFieldOptions, in the same
			// order, so the ctl00, ctl01 prefixes follow those controls' generated IDs: with
			// fields A (no options), B and C, B posts as ctl00$FIELD_B and C as ctl01$FIELD_C.
			int x=0;
			bool cookieFound=false;
			for (int i=0; i<excel.Fields.Count; i++)
			{
				ExcelField field=(ExcelField)excel.Fields[i];
				if (field.Sortable || field.Selectable || field.Criteria)
				{
					string aspName = "ctl" + x.ToString("00") + "$FIELD_" + field.TrueName;
					if (Request.Form[aspName]!=null)
					{
						// For Condition, the operator and value come from the TrueName_op and
						// TrueName_val form fields. The chosen option is then applied and kept in
						// a five-hour cookie, which ShowFieldOptions uses to preselect it.
						if (Request.Form["ctl" + x.ToString("00") + "$FIELD_" + field.TrueName].Trim() =="Condition")
							field.SetCondition(Request.Form[field.TrueName + "_op"].Trim(), Request.Form[field.TrueName + "_val"]);					
						field.SetAction(Request.Form["ctl" + x.ToString("00") + "$FIELD_" + field.TrueName].Trim());
					
						HttpCookie ck=new HttpCookie(field.TrueName, Request.Form[aspName]);
						ck.Expires=DateTime.Now.AddHours(5);
						Response.Cookies.Add(ck);
						cookieFound=true;
					}
					x++;
				}
			}
			return cookieFound;
		}

		/// <summary>
		/// All step logic runs here at render time, after postback data is loaded, rather than in
		/// event handlers.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			hideForm=false;
			if (Request.QueryString.Get("action") != null && (Request.QueryString.Get("action")=="showSaved" || Request.QueryString.Get("action")=="showDrillDown"))
			{
				hideForm=true;
				LoadSavedExcel(writer);
			}
			else if (Select1.Value != "")
			{
				stepOne=false;
				Select1.Visible=false;
				Label1.Visible=false;

				string actionStep = Session["actionStep"].ToString();

				//Generate an excelFormatter based on the user file selection (begin step 2)
				excel = new ExcelFormatter(Server.MapPath("xml/" + Select1.Value+ ".xml"));

				// Field and parameter controls are rebuilt on every request so that posted values
				// can be matched by name.
				ShowFieldOptions();
				CreateParamaterInput();
				// || stops at the first true result, so both methods are called again inside the
				// block to make sure field choices are applied; setCustomControlValues therefore
				// runs twice and re-adds its cookies.
				if ( setCustomControlValues() || SetFieldValues())
				{
					setCustomControlValues();
					SetFieldValues();
					hideForm=true;
					LoadExcel(writer);
				}
			}

			if (!hideForm)
				base.Render(writer);
		}

		//These are here for when custom selects extend to have visible actions in addition to just hidden.  (such as change fields during postback")
		private void DynControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList curDropDown=(DropDownList)sender;
			Response.Write(curDropDown.ID);

		}

		private void Selectd_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList curDropDown=(DropDownList)sender;
			Response.Write(curDropDown.ID);
		}

		private void loadRelavantCustomControls()
		{	
			for (int i=0; i<excel.CustomControls.Count;i++)
			{
				// Label2 is shown once any custom control is defined, even if loading that control
				// fails.
				Label2.Visible=true;
				try
				{
					SPParam custParam=(SPParam)excel.CustomControls[i];
					// Each parameter needs a control at BRABEVIOComponents/param plus its name
					// plus .ascx; the control is loaded with the current user and web.OCONN and
					// placed in Placeholder2.
					Control c = LoadControl("BRABEVIOComponents/param" + custParam.Name + ".ascx"); 
					BRABEVIOComponents.BRABEVIOWebControl myControl=(BRABEVIOComponents.BRABEVIOWebControl)c;
					myControl.BRABEVIOLoad(web.User, web.OCONN );
					Placeholder2.Controls.Add(myControl);  
				}
				catch (Exception ex)
				{
					// A missing control is reported only when Debug is in the query string; any
					// other error is always written with its full text.
					if (ex.GetType()==typeof(System.IO.FileNotFoundException) || (ex is HttpException && ((HttpException)ex).GetHttpCode() == 404))
					{
						SPParam custParam=(SPParam)excel.CustomControls[i];
						if (Request.QueryString.Get("Debug") != null)
							Response.Write("<span style='color:black; font-size:12px; text-decoration:bold'><b>" + custParam.Name + "</b> : </span><span style='color:green; font-size:11px; text-decoration:bold'>Control not found.</span><br><br>");
					}
					else
					{
						SPParam custParam=(SPParam)excel.CustomControls[i];
						Response.Write("<span style='color:black; font-size:12px; text-decoration:bold'><b>" + custParam.Name + "</b> : </span><span style='color:red; font-size:11px; text-decoration:bold'>" + ex.ToString() +"</span><br><br>");
					}
				}

			}  
		}		

		private bool setCustomControlValues()
		{
			bool found=false;
			loadRelavantSystemControls();
			for (int i=0; i<excel.CustomControls.Count;i++)
			{
				try
				{
					SPParam custParam=(SPParam)excel.CustomControls[i];

					// A parameter counts as posted when a form field with its exact name exists;
					// its value and a five-hour cookie are then set.
					if (Request.Form.Get(custParam.Name) != null )
					{

						custParam.Value=Request.Form.Get(custParam.Name);
						
						//Save Custom Control Set Values as cookie
						HttpCookie ck=new HttpCookie(custParam.Name, Request.Form.Get(custParam.Name));
						ck.Expires=DateTime.Now.AddHours(5);
						Response.Cookies.Add(ck);
						
						found=true;
					}
				}
				catch (Exception ex)
				{					
					if (Request.QueryString.Get("Debug") != null)
					{
						SPParam custParam=(SPParam)excel.CustomControls[i];
						Response.Write("<span style='color:black; font-size:12px; text-decoration:bold'><b>" + custParam.Name + "</b> : </span><span style='color:red; font-size:11px; text-decoration:bold'>" + ex.ToString() +"</span><br><br>");
					}
				}
			}
			return found;
		}

		private void loadRelavantSystemControls()
		{
			for (int i=0; i<excel.SystemControls.Count; i++)
			{
				SPParam systemParam = (SPParam)excel.SystemControls[i];
				// Names match case-insensitively; any other system parameter keeps its value.
				switch(systemParam.Name.ToLower())
				{
					case "userid":
						systemParam.Value=web.User.ID;
						break;
					case "groupid":
						systemParam.Value=web.User.groupID;
						break;
					case "accountlength":
						systemParam.Value = web.User.accountLength;
						break;		
				}
			}
		}

		/// <summary>
		/// Adds one custom_select for each sortable, selectable or criteria field. It offers
		/// --Select-- followed by Hide, Sort Ascending, Sort Desending and Condition as the field's
		/// flags allow, and preselects the option saved in that field's cookie.
		/// </summary>
		private void ShowFieldOptions()
		{
			Session["actionStep"]="fields";  //passes method shows fields

			for (int i=0; i<excel.Fields.Count; i++)
			{
				// Label3 is shown as soon as any field exists, even one that has no options.
				Label3.Visible=true;
				ExcelField field=(ExcelField)excel.Fields[i];
				if (field.Sortable || field.Selectable || field.Criteria)
				{
					Control c = LoadControl("custom_select.ascx"); 
					custom_select MyControl=(custom_select)c;
					DropDownList DynControl = new DropDownList();	

					MyControl.setTitle("TEST");
					// The select's ID, FIELD_ plus TrueName, is the name SetFieldValues looks for
					// in the posted form.
					MyControl.CurSelect1.ID = "FIELD_" + field.TrueName;
					MyControl.CurSelect1.Items.Clear();

					MyControl.DIV1.InnerHtml = "<B>" + field.DisplayName + "</B>";

					if (field.DrillDown)
						MyControl.DIV1.InnerHtml += "<i><span style='color:E0DFE3;font-size:9px'> * Drilldown Only</span></i>";
					
					MyControl.CurSelect1.Items.Add("--Select--");
					if (field.Selectable)
					{
						System.Web.UI.WebControls.ListItem option=new System.Web.UI.WebControls.ListItem("Hide");
						if (Request.Cookies[field.TrueName]!= null)
						{
							if (Request.Cookies[field.TrueName].Value=="Hide")
							{
								option.Selected=true;
							}
						}
						MyControl.CurSelect1.Items.Add(option);
					}
					if (field.Sortable)
					{
						System.Web.UI.WebControls.ListItem option=new System.Web.UI.WebControls.ListItem("Sort Ascending");
						if (Request.Cookies[field.TrueName]!= null)
						{
							if (Request.Cookies[field.TrueName].Value=="Sort Ascending")
							{
								option.Selected=true;
							}
						}
						MyControl.CurSelect1.Items.Add(option);
						// These option texts go into cookies and to SetAction, so their spelling
						// must match what was stored.
						option=new System.Web.UI.WebControls.ListItem("Sort Desending");
						if (Request.Cookies[field.TrueName]!= null)
						{
							if (Request.Cookies[field.TrueName].Value=="Sort Desending")
							{
								option.Selected=true;
							}
						}
						MyControl.CurSelect1.Items.Add(option);
					}
					if (field.Criteria)
					{
						MyControl.criteria=true;
						MyControl.setCID(field.TrueName);
						System.Web.UI.WebControls.ListItem option=new System.Web.UI.WebControls.ListItem("Condition");
						if (Request.Cookies[field.TrueName]!= null)
						{
							if (Request.Cookies[field.TrueName].Value=="Condition")
							{
								option.Selected=true;
							}
						}
						MyControl.CurSelect1.Items.Add(option);
					}
				
					PlaceHolder1.Controls.Add(MyControl);  
				}
			}			
		}

		private void CreateParamaterInput()
		{
			// Session.Add replaces the existing actionStep value.
			Session.Add("actionStep","params");  //passes method shows fields
			loadRelavantCustomControls();
		}

		private void Submit1_ServerClick(object sender, EventArgs e)
		{
			
		}
	}
}
