/*
 * Renders a saved report, named by a GUID in the query string, either as a data grid (optionally
 * sent as an Excel download) or, when reached from a graph bar, as a bar chart one drill level
 * deeper. Render opens the connection and calls LoadSavedExcel, which loads the saved formatter,
 * narrows it through DrillDownAccountCode or ModifyExcelForGraph, and hands it to LoadExcel.
 * LoadExcel builds the data reader, enforces the row limit, and either draws the chart or binds
 * DataGrid1, whose handlers rename headers and format numeric cells. The fields excel, level,
 * drillOnKey, UID and id carry state between these steps within one request, so the call order
 * matters.
 */
namespace briberix
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using System.ComponentModel;
	
	/// <summary>
	///		Summary description for DrillDown.
	/// </summary>
	public partial class DrillDown : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected BRABEVIOWebCommon web;
		/// <summary>
		/// Set in LoadSavedExcel and read by the grid event handlers; it stays null until Render
		/// runs.
		/// </summary>
		private ExcelFormatter excel=null;
		/// <summary>
		/// LoadExcel refuses any result above this count: 45000 rows render, 45001 rows produce the
		/// error message instead.
		/// </summary>
		private int ExcelMax = 45000;
		private string UID = "";
		/// <summary>
		/// Cleared by DrillDownAccountCode when a deeper account level exists, so LoadExcel then
		/// builds the reader without passing the key.
		/// </summary>
		private bool drillOnKey = true;
		/// <summary>
		/// Drill level taken from glevel; 1 means account-level drilling, and it is incremented
		/// once the drill moves past the account levels.
		/// </summary>
		private int level = 1;
		/// <summary>
		/// Starts as the requested report's Guid and is replaced by the Guid that Save returns.
		/// </summary>
		private System.Guid id;
		private bool showS = false;

		private void Page_Load(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// All work happens at render time: the connection is opened here and the report output is
		/// written through the writer or Response.
		/// </summary>
		override
			protected void Render(System.Web.UI.HtmlTextWriter writer)
		{
			web = new BRABEVIOWebCommon();
			web.Connect();
			LoadSavedExcel(writer);

		}

		/// <summary>
		/// Loads the saved report named by ?id=; a link from a graph bar also carries the user
		/// (uid) and drill level (glevel) and drills to the next account level or key, or past
		/// the account levels to the rows of the bar's drill column.
		/// </summary>
		private void LoadSavedExcel(System.Web.UI.HtmlTextWriter writer)
		{
			// new Guid throws on a missing or malformed id, and nothing here catches it.
			id = new Guid(Request.QueryString.Get("id"));
			excel = ExcelFormatter.Load(Server.MapPath("data"), id);
			if (Request.QueryString.Get("uid") != null)
				UID = Request.QueryString.Get("uid");
			if (Request.QueryString.Get("glevel") != null)
				level = Convert.ToInt32(Request.QueryString.Get("glevel"));
			if (Request.QueryString["graph"] != null && level == 1)
				DrillDownAccountCode(excel);
			else if (Request.QueryString["graph"] != null)
			{
				// past the account levels: keep the rows that meet every field condition
				ModifyExcelForGraph();
				// Level is advanced before LoadExcel asks for the next drill column and key.
				level++;
				// The condition is rebuilt from scratch, joining each non-empty field condition
				// with AND; fields with conditions c1 and c2 give "c1 AND c2".
				excel.Condition = "";
				foreach (ExcelField ef in excel.Fields)
					if (ef.Condition != null && ef.Condition != "")
						excel.Condition += (excel.Condition == "" ? "" : " AND ") + ef.Condition;
			}
			LoadExcel(writer);
		}

		private void ModifyExcelForGraph()
		{
			for (int i=0;i < excel.Fields.Count;i++)
			{
				ExcelField ef = (ExcelField) excel.Fields[i];
				// Matching is case-insensitive, and every field whose TrueName equals drillCol
				// gets the key as an equality condition.
				if (ef.TrueName.ToLower() == Request.QueryString.Get("drillCol").ToLower())
				{
					ef.Criteria = true;
					ef.SetCondition("=",Request.QueryString.Get("key"));
				}				
			}
		}

		private void DrillDownAccountCode(ExcelFormatter eFormat)
		{
			//Determine where in the account lengths this is?  

			string accountStart = eFormat.GetParameterValue("AccountStart");
			string accountLength = eFormat.GetParameterValue("AccountLength");

			// get next accountlength - must sort by account length or we will fail badly.
			string sql = "SELECT BRABEVIOConfigAccountLevel.* FROM BRABEVIOUser U INNER JOIN BRABEVIOUserToUserGroup UG ON U.UserID = UG.UserID INNER JOIN BRABEVIOUserGroup ON UG.GroupID = BRABEVIOUserGroup.GroupID INNER JOIN BRABEVIOConfigAccountLevel ON BRABEVIOConfigAccountLevel.AccountStructureName = BRABEVIOUserGroup.AccountStructureName WHERE  (U.UserID = @UID) AND BRABEVIOConfigAccountLevel.AccountLength > @AccountLength ORDER BY BRABEVIOConfigAccountLevel.AccountLength ";

			SqlCommand cmd1= web.OCONN.CreateCommand();
			cmd1.CommandText = sql;
			cmd1.Parameters.Add(new SqlParameter("@UID", UID));
			cmd1.Parameters.Add(new SqlParameter("@AccountLength", accountLength));
			SqlDataReader rd = cmd1.ExecuteReader();
			// The ORDER BY puts the smallest longer account length first, so this single Read
			// picks the next level down.
			if (rd.Read()) 
			{
				eFormat.SetParameterValue("AccountStart", rd["StartPosition"].ToString());
				// The new length adds the row's length to the current one; a current length of 4
				// and a row value of 2 give 6.
				eFormat.SetParameterValue("AccountLength", (System.Convert.ToInt32(rd["AccountLength"]) + System.Convert.ToInt32(accountLength)).ToString());
				eFormat.SetParameterValue("AccountCodeStart", Request.QueryString.Get("key"));
				eFormat.SetParameterValue("AccountCodeEnd", Request.QueryString.Get("key") + "ZZZZZZ");
				// The key now travels in AccountCodeStart and AccountCodeEnd, so LoadExcel must
				// not also drill on it.
				drillOnKey = false;
				excel = eFormat;
			}
			else
			{
				// No deeper account level: the key bounds the codes, the drill column is filtered,
				// and level moves past the account levels.
				eFormat.SetParameterValue("AccountCodeStart", Request.QueryString.Get("key"));
				eFormat.SetParameterValue("AccountCodeEnd", Request.QueryString.Get("key") + "z");
				ModifyExcelForGraph();
				level++;
			}
		
			// Closed before LoadExcel runs its report query on the same web.OCONN connection.
			rd.Close();


		}


		private void LoadExcel(System.Web.UI.HtmlTextWriter writer)
		{

			bool cant = false;
			ExcelDataReader xcldr = null;
			try 
			{
				//Should we drill down to key, or child?
				if (drillOnKey)
					if (Request.QueryString.Get("action") != "showDrillDown")
					{
						// ctdrilldown carries an ASCII condition in Base64 in cond, which replaces
						// the report condition and switches off cross-tab output.
						if (Request.QueryString.Get("action") == "ctdrilldown")
						{
							System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
							string newcond = encoding.GetString(System.Convert.FromBase64String(Request.QueryString.Get("cond")));
							excel.Condition = newcond;
							excel.CrossTab = false;

						}		

						xcldr = new ExcelDataReader(excel, web.OCONN);
					}
					else
						xcldr = new ExcelDataReader(excel, web.OCONN,Request.QueryString.Get("key"));
				else
					xcldr = new ExcelDataReader(excel, web.OCONN);

				if (xcldr.RowCount > ExcelMax) 
				{
					Response.Write("<br><br><Span style='color:red'><b>The Resulting dataset of " + xcldr.RowCount + " records is too large for Excel to handle.  Please narrow you parameters and try again.</b></span>");
					cant = true;
				}	
				//Assume clicked on graph
				else if (Request.QueryString["graph"] != null && showS == false)
				{
					// the drilled report is saved apart, so the other bars of the chart still drill from theirs
					id = excel.Save(Server.MapPath("data"));					

					// The chart control draws the next level as a bar chart and receives the saved
					// id, UID and level.
					System.Web.UI.Control c = LoadControl("pieChart.ascx");
					pieChart pc = (pieChart) c;
					pc.createBarchart("",excel.GetPrimaryValue(),excel.GetDrill(level),excel.GetDrillKey(level),"Cost by Account Code",800,800,(DataView)xcldr.bindingObject,id, UID, level);
				}
				else
				{
					
					// Excel output is chosen when the Accept header mentions ms-excel or oinexcel
					// is present; a request without an Accept header throws and lands in the catch
					// below.
					if (Request.Headers.Get("Accept").IndexOf("ms-excel") != -1 || Request.QueryString.Get("oinexcel") != null )
					{

						Response.ContentType="application/ms-excel";
						// A fresh Guid in the filename gives every download a distinct name.
						Response.AddHeader("Content-Disposition","inline;filename=BRABEVIO_WorkBook" + System.Guid.NewGuid().ToString() + ".xls");
					
					}
				
					id = excel.Save(Server.MapPath("data"));
					
					DataGrid1.DataSource =xcldr.bindingObject;
					DataGrid1.DataBind();
					DataGrid1.RenderControl(writer);

				}
			}
			catch (Exception e) 
			{
				// Any failure while reading or rendering is shown as an HTML-encoded message in
				// place of the grid.
				Response.Write("<span style='color:red; font-size:11px; text-decoration:bold'>" + Server.HtmlEncode(e.Message) + "</span><br><br>");

			}
		}

		private void DataGrid1_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs i)
		{
		    if (i.Item.ItemType == ListItemType.Header)
			{
				TableCellCollection cells = i.Item.Cells;
				foreach (TableCell tCell in cells) 
				{
					// The header cell holds the column name, which is looked up to produce the
					// friendly name followed by a small add-on string.
					tCell.Text = (excel.GetFriendlyName(tCell.Text) + "<span style='font-size:8px;color=black;font-color:black;'>"+ excel.GetAddOnString(tCell.Text) + "</span>");
				}
			}
		}


		private void DataGrid1_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs i)
		{
			// data grid bound items
			for (int counter = 0; counter < i.Item.Cells.Count; counter++) 
			{
				try 
				{
					// The culture named by the charset app setting formats the numbers; it is read
					// again for every cell.
					string lang = System.Configuration.ConfigurationSettings.AppSettings.Get("charset");
					System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(lang);

					// Cells that don't parse as decimal throw FormatException and keep their text,
					// so only numeric cells are reformatted.
					decimal l = Convert.ToDecimal(i.Item.Cells[counter].Text);
					if (excel == null) Response.Write("Excel object is null :(");
					// The format string comes from the visible field at the same index as the
					// cell.
					i.Item.Cells[counter].Text = l.ToString(excel.GetVisibleField(counter,true).format,ci);
				}
				catch (System.FormatException) {}
			}
		}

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
			this.DataGrid1.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.DataGrid1_ItemCreated);
			this.DataGrid1.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.DataGrid1_ItemDataBound);

		}

	}
}
