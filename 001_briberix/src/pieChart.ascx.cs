/*
 * Draws a bar chart from a DataView into a JPEG named by a new GUID and writes an img tag that
 * loads it through BRABEVIOImage.aspx. It also adds a CIMSBAR image map whose rectangles link each
 * bar to its drill-down. createBarchart scales and draws the bars, then passes its already reduced
 * height to createBarchartMap, which repeats the same scaling so each area sits over its bar. Rows
 * labelled Run Total or 0, and rows with a null value, are skipped in both methods.
 */
namespace briberix
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web.UI.WebControls;
	using System.Web.UI;

	/// <summary>
	///		Summary description for pieChart.
	/// </summary>
	public class pieChart : System.Web.UI.UserControl
	{
		/// <summary>
		/// X offset in pixels where the first bar starts; both methods add it so that the map areas
		/// line up with the bars.
		/// </summary>
		int intBottomSpace=60;
		
		public void createBarchart(string tableName, string dataColumnName, string labelColumnName, string keyColumnName, string title, int width, int height, DataView ds, Guid id, string userID, int level)
		{
			//Establish settings
			int maxBarHeight=0;
			int bottomMargin=40;
			int barCount=0;
			int rightMargin=20;
			int i;
			int barGridLines=15;

			Guid imgGuid = Guid.NewGuid();
			Bitmap bm = new Bitmap(width,height);

			// The bitmap keeps its full size, but the bar baseline moves up 90 px to leave room
			// for the rotated labels: a height of 800 puts the baseline at 710.
			height-=90;
			
			// Without a separate key column, drill links use the label value.
			if (keyColumnName=="")
				keyColumnName=labelColumnName;

			// draw the rows the view shows (its filter and sort), not every row of its table
			ds = ds.ToTable().DefaultView;

			for (i=0; i<ds.Table.Rows.Count; i++)
			{
				// This first pass finds the tallest value and how many bars will be drawn.
				if (ds.Table.Rows[i][labelColumnName].ToString() !="Run Total" && ds.Table.Rows[i][labelColumnName].ToString().Trim()!="0" && ds.Table.Rows[i][dataColumnName]!= DBNull.Value)
				{
					int barHeight = Convert.ToInt32(ds.Table.Rows[i][dataColumnName]);

					if ( barHeight > maxBarHeight)
						maxBarHeight = barHeight;
					barCount++;
				}
			}

			if (barCount!=0)
			{
				// Worked numbers: with a baseline at 710 and a tallest value of 335, barMult is
				// (710-40)/335 = 2.0; with 7 bars the spacing is (800-20-60)/7 by integer
				// division, which gives 102 px.
				double barMult = Convert.ToDouble((height-bottomMargin)) / Convert.ToDouble(maxBarHeight);  //height=120;  tallest bar=80 , 
				//actual height of height-bottomMargin
				double barSpacePx = (width - rightMargin - intBottomSpace)/barCount;
				// Each bar takes half its slot, 51 px in that example, and never less than 1 px.
				double barThicknessPx= 0.5*barSpacePx;  //.5 of the barspace pixels should be barthickness

				if (barThicknessPx < 1)
					barThicknessPx=1;

				Graphics gr = Graphics.FromImage(bm);

				gr.Clear(Color.White);
				gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

				Font headingFont = new Font("Arial", 14);	
				// The title is drawn twice: in gray one pixel right and two down, then in blue on
				// top, giving a shadow.
				gr.DrawString(title, headingFont, Brushes.Gainsboro, new PointF((width+1)/3,7));
				gr.DrawString(title, headingFont, Brushes.Blue, new PointF(width/3, 5));

				SolidBrush brush = new SolidBrush(Color.BlanchedAlmond);
				Pen pen = new Pen(brush);
				SolidBrush labelBrush = new SolidBrush(Color.Bisque);
				// Fifteen grid steps span the distance from the baseline up to bottomMargin; with
				// 670 px and a maximum of 300, each step is about 44.7 px and the labels rise by
				// 20.
				double barHeightMult = ((height) - bottomMargin)/(double)barGridLines;
				double barHeight = maxBarHeight/ (double)barGridLines;
				int barLine=0;

				for (double curHeight=height; curHeight > bottomMargin; curHeight -= barHeightMult, barLine++ )
				{
					Font barFont = new Font("Arial", 7);
					double barValue = barHeight * barLine;
					gr.DrawString(barValue.ToString("0.##"),barFont, Brushes.Brown, new PointF(5, (int)curHeight));
					PointF s = new PointF(10, (int)curHeight);
					PointF e = new PointF(width-10, (int)curHeight);
					gr.DrawLine(pen, s, e);
				}

				for (i=0; i<ds.Table.Rows.Count; i++)
				{
					if (ds.Table.Rows[i][labelColumnName].ToString() !="Run Total" && ds.Table.Rows[i][labelColumnName].ToString().Trim()!="0" && ds.Table.Rows[i][dataColumnName]!= DBNull.Value)
					{
						// Bar x uses the row index i, not the count of drawn bars, so skipped rows
						// leave empty slots; bars that scale to 0 px are not drawn.
						int curHeight = (int)(barMult * Convert.ToDouble(ds.Table.Rows[i][dataColumnName]));
						if (curHeight > 0)
						{
							Rectangle rect = new Rectangle( (int)(i * barSpacePx)+intBottomSpace, height - curHeight, (int)barThicknessPx, curHeight );
							System.Drawing.Drawing2D.LinearGradientBrush br=new System.Drawing.Drawing2D.LinearGradientBrush(rect, Color.DarkOrange, Color.DimGray, System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
							gr.FillRectangle(br, rect);

							System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath(System.Drawing.Drawing2D.FillMode.Winding);
							// The label is drawn as an outline path that starts at the bar's
							// centre on the baseline and is rotated 30 degrees about that point.
							path.AddString(
								ds.Table.Rows[i][labelColumnName].ToString().Trim(), 
								System.Drawing.FontFamily.GenericSansSerif, (int) FontStyle.Regular, 8, new PointF( (float)(i * barSpacePx+intBottomSpace+0.5 * barThicknessPx), (float)height), System.Drawing.StringFormat.GenericDefault);
							System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();
							matrix.RotateAt((float)30, new PointF((float)(int)(i * barSpacePx + intBottomSpace + 0.5 * barThicknessPx), (float)height ));
							path.Transform(matrix);
							gr.DrawPath(new Pen(Color.Black), path);
						}
					}
				}
				System.IO.File.Delete(MapPath("curChart.jpg"));
			
				// Server.MapPath resolves the GUID file name against the current request's folder.
				System.IO.FileStream myFile = new System.IO.FileStream(Server.MapPath( imgGuid + ".jpg"), System.IO.FileMode.Create);
				bm.Save(myFile, System.Drawing.Imaging.ImageFormat.Jpeg);
				myFile.Close();
				gr.Dispose();
			}
			// With no bars nothing is saved, yet the img tag is still written and no map follows
			// it.
			bm.Dispose();
			Response.Write("<img src='BRABEVIOImage.aspx?img=" + imgGuid + "' usemap='#CIMSBAR' border='0'>"); //no cache
			// The map is skipped when there are no bars, which also keeps createBarchartMap from
			// dividing by a zero bar count.
			if (barCount!=0)
				createBarchartMap(tableName, dataColumnName, labelColumnName, keyColumnName, title, width, height, ds, id, userID, level);
			
			
		}

		/// <summary>
		/// Summary description for pieChart.
		/// </summary>
		public void createBarchartMap(string tableName, string dataColumnName, string labelColumnName, string keyColumnName, string title, int width, int height, DataView ds, Guid id, string userID, int level)
		{
			//Establish settings
			int maxBarHeight=0;
			int bottomMargin=40;
			int barCount=0;
			int rightMargin=20;
			int i;
			// Bars at level 3 link back to the current URL; lower levels link to DrillDown.aspx
			// with the URL-encoded key, graph=true, the key column, the user and the level.
			int lastDrillLevel=3;

			for (i=0; i<ds.Table.Rows.Count; i++)
			{
				if (ds.Table.Rows[i][labelColumnName].ToString() !="Run Total" && ds.Table.Rows[i][labelColumnName].ToString().Trim()!="0" && ds.Table.Rows[i][dataColumnName]!= DBNull.Value)
				{
					int barHeight = Convert.ToInt32(ds.Table.Rows[i][dataColumnName]);

					if ( barHeight > maxBarHeight)
						maxBarHeight = barHeight;
					barCount++;
				}
			}

			double barMult = Convert.ToDouble((height-bottomMargin)) / Convert.ToDouble(maxBarHeight);  //height=120;  tallest bar=80 , 
			// Here spacing and thickness are integers, for example 102 and 51, and areas use i
			// times the spacing as the drawing pass does: i = 2 gives x from 264 to 315, with the
			// top at height - curHeight and the bottom at the baseline.
			int barSpacePx = (width - rightMargin - intBottomSpace)/barCount;

			int barThicknessPx= (int)(0.5*barSpacePx);  //.5 of the barspace pixels should be barthickness

			double barThicknessMult = Convert.ToDouble(barSpacePx);
	
			string xmlOut="";

			for (i=0; i<ds.Table.Rows.Count; i++)
			{
				if (ds.Table.Rows[i][labelColumnName].ToString() !="Run Total" && ds.Table.Rows[i][labelColumnName].ToString().Trim()!="0" && ds.Table.Rows[i][dataColumnName]!= DBNull.Value)
				{

					int curHeight = (int)(barMult * Convert.ToDouble(ds.Table.Rows[i][dataColumnName]));
					if (curHeight > 0)
					{	
						string url = "";

						// The drill page URL is built by replacing graph.aspx in the current path.
						if (level != lastDrillLevel)
							url = Request.Url.GetLeftPart(System.UriPartial.Path).Replace("graph.aspx","DrillDown.aspx") + "?action=showDrillDown&id=" + id + "&key=" + Server.UrlEncode(ds.Table.Rows[i][keyColumnName].ToString().Trim()) + "&graph=true&drillCol=" + keyColumnName + "&uid=" + Server.UrlEncode(userID)+ "&glevel=" + level; 
						else
							url = Request.Url.ToString();

						xmlOut = xmlOut + "<area alt='" + 
							Server.HtmlEncode(ds.Table.Rows[i][labelColumnName].ToString().Trim()) + 
							"' title='" + 
							Server.HtmlEncode(ds.Table.Rows[i][labelColumnName].ToString().Trim()) +
							"' shape='rect' href='" + Server.HtmlEncode(url)+ "' coords='" +
							(i * barThicknessMult+intBottomSpace).ToString() + 
							"," + (height - curHeight).ToString() + 
							"," + (i * barThicknessMult + barThicknessPx+intBottomSpace).ToString() + 
							"," + height.ToString() + "'>";
					}
				}
			}
			// The map name matches usemap='#CIMSBAR' on the img tag written by createBarchart.
			xmlOut="<map name='CIMSBAR'>" + xmlOut + "</map>";
			Response.Write(xmlOut);
			return ;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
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
