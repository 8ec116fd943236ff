/*
 * Turns a report definition held by an ExcelFormatter into something a page can bind to or export.
 * Both constructors run CreateExcelDataReader, which takes one of three paths. A stored procedure
 * result is loaded into a DataSet and then pivoted into a cross-tab table, rolled up into one
 * parent row per group value, or filtered and sorted in place. Any other report type runs the
 * formatter's SELECT through a live SqlDataReader. The result always ends up in bindingObject. For
 * CSV export on the reader path, CreateHeaders must run before Write, or the header line comes out
 * empty.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Collections;
using System.Data.SqlClient;
using System.Web;

namespace briberix
{
	/// <summary>
	/// Excel Data Reader is used to convert a SQLDataReader object
	/// into an Excel file
	/// </summary>
	/// 
	public class ExcelDataReader
	{
		/// <summary>
		/// Set only on the non-stored-procedure path; Write and CreateHeaders read from it, so on
		/// the other paths it stays null.
		/// </summary>
		public SqlDataReader CurReader = null;
		/// <summary>
		/// The SELECT text produced by BuildSQL for the reader path.
		/// </summary>
		private string   sql_run;
		/// <summary>
		/// Holds the result for binding: a filtered DataView, the cross-tab DataTable, or the open
		/// SqlDataReader.
		/// </summary>
		public object bindingObject = null;
		/// <summary>
		/// True when a drill key is passed or the formatter has a Condition; it keeps
		/// drill-down-only columns, skips grouping and adds the key to the row filter.
		/// </summary>
		public bool DrillDown = false;
		public string DrillDownKey = "";

		private ArrayList Headers = null;

		public int MaxNumber = -1;
		public ExcelFormatter Formatter = null;
		public int RowCount = 0;
		public ArrayList CrossTabValues = null;

		/// <summary>
		/// Sets the flag and key before the shared setup, so the key filter and column visibility
		/// apply during it.
		/// </summary>
		public ExcelDataReader(ExcelFormatter excelFormat, SqlConnection oConn, string strDrillDown)
		{
			DrillDown = true;
			DrillDownKey = strDrillDown;
			CreateExcelDataReader(excelFormat,oConn);
		}

		public ExcelDataReader(ExcelFormatter excelFormat, SqlConnection oConn)
		{
			CreateExcelDataReader(excelFormat,oConn);
		}

		/// <summary>
		/// Fills a "Client" table with every row of the client table; it does not use the formatter
		/// and is independent of the report paths.
		/// </summary>
		public DataSet GetClientDataSet(SqlConnection oConn)
		{
			string sql = "SELECT * FROM BRABEVIOClient";

			SqlCommand cmd = oConn.CreateCommand();
			cmd.CommandText = sql;

			SqlDataAdapter da = new SqlDataAdapter();
			da.SelectCommand = cmd;

			DataSet data = new DataSet();
			da.Fill(data,"Client");

			return data;

		}

		/// <summary>
		/// Builds bindingObject from the formatter; Headers is reset here, so this must run before
		/// CreateHeaders.
		/// </summary>
		public void CreateExcelDataReader(ExcelFormatter excelFormat, SqlConnection oConn)
		{
			Headers = new ArrayList();
			Formatter = excelFormat;

			// A formatter-level Condition also forces drill-down mode; further down it replaces
			// the field conditions and drill key entirely.
			if(excelFormat.Condition != "")
				DrillDown = true;

			// if the SQL is a stored procedure parse it
			if(excelFormat.SQLType == "storedprocedure")
			{
				SqlCommand cmd = new SqlCommand(excelFormat.SQL,oConn);
				cmd.CommandType  = CommandType.StoredProcedure;
				cmd.CommandTimeout = 200;
				// Adds every parameter not marked SQLIgnore, each named with a leading "@".
				excelFormat.LoadParamaters(cmd);

				SqlDataAdapter da = new SqlDataAdapter();
				da.SelectCommand = cmd;

				DataSet data = new DataSet();
				da.Fill(data,"Excel");
				
				DataView tempView = null;

				// The cross-tab path sets bindingObject itself and skips the column, filter and
				// sort steps below.
				if(excelFormat.CrossTab)
				{
					CreateCrossTabTable(data,"Excel");
				}
				else
				{
				// Grouping applies only at the top level; in drill-down the flat detail rows are
				// kept so one group's rows can be filtered out.
				if (excelFormat.GroupBy && !this.DrillDown)
					tempView = CreateRelationalDataTable(data,excelFormat,"Excel");
				else
					tempView = data.Tables["Excel"].DefaultView;

				// Counted before RowFilter is applied; in grouped mode this is the number of
				// distinct group values, including a "Run Total" row when running totals are on.
				RowCount = tempView.Table.Rows.Count;

				// set the columns selected
				for(int intCol = 0; intCol < tempView.Table.Columns.Count; intCol++)
				{	
					// A column with no visible field definition is dropped. Stepping the counter
					// back keeps the next column, which slides into this index, from being
					// skipped. Columns that cannot be removed, such as the group column held by
					// the relation, stay.
					if(!excelFormat.showHideSPField(tempView.Table.Columns[intCol].ColumnName,DrillDown))
						if (tempView.Table.Columns.CanRemove(tempView.Table.Columns[intCol]))
						{
							tempView.Table.Columns.Remove(tempView.Table.Columns[intCol].ColumnName);
							intCol--;
						}
				}
				
				// build the conditions into a sesction of sql 
				string conditionSQL = "";
				// Each field condition is already a full clause from SetCondition, so they are
				// simply chained with " AND ".
				for(int i=0; i < excelFormat.Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)excelFormat.Fields[i];

					if (fld.Condition != null && fld.Condition != "") 
						conditionSQL = conditionSQL + fld.Condition + " AND ";
				}
				// The drill key is matched as text on the group column, with single quotes doubled
				// so the filter expression stays well formed.
				if(DrillDown)
					conditionSQL = conditionSQL + excelFormat.GroupByCol + " = '" + (DrillDownKey == null ? "" : DrillDownKey.Replace("'", "''")) + "' AND ";
					

				// A formatter Condition is used as the whole filter, discarding the field
				// conditions and drill key built above.
				if(Formatter.Condition != "")
				{
					conditionSQL = Formatter.Condition;
					tempView.RowFilter = conditionSQL;
				}
				else if(conditionSQL != "")
				{
					// Strips the trailing " AND " (5 characters): "A = '1' AND B = '2' AND "
					// becomes "A = '1' AND B = '2'".
					conditionSQL = conditionSQL.Substring(0,conditionSQL.Length - 5); 
					tempView.RowFilter = conditionSQL;
				}

				// BUIL THwE SORT STRING
				//  loop through and concact an order by sql string
				tempView.Sort = excelFormat.BuildSortString(DrillDown);
				
				bindingObject = tempView;
			}
			}
			else
			{
				// Only the exact lower-case "storedprocedure" type takes the branch above; table
				// and view reports get a SELECT of their visible fields here.
				sql_run = excelFormat.BuildSQL();

				SqlCommand cmd = oConn.CreateCommand();
				cmd.CommandText = sql_run;
				// ExecuteReader needs the connection already open, and the reader keeps it busy
				// until the caller has consumed it.
				CurReader = cmd.ExecuteReader();

				bindingObject = CurReader;
			}
		}

		/// <summary>
		/// Builds a parent table with one row per distinct group value and adds expression columns
		/// that aggregate its child rows. For example, detail rows (N, 5), (N, 7) and (S, 3) under
		/// Sum become the parent rows N = 12 and S = 3.
		/// </summary>
		public DataView CreateRelationalDataTable(DataSet data, ExcelFormatter excelFormat, string tableName)
		{
			string mainTable = excelFormat.GroupByCol; 

			// The running-total row is computed over all existing rows before it is added, so it
			// does not count itself.
			if (excelFormat.RunTotal)
			{
				DataRow runRow = data.Tables[tableName].NewRow();
			

				for(int i=0; i < excelFormat.Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)excelFormat.Fields[i];

					if(fld.GroupBy)
						runRow[fld.TrueName] = "Run Total";
					if(fld.Function)
						runRow[fld.TrueName] = data.Tables[tableName].Compute( fld.strFunction + "(" + fld.TrueName + ")","" ) ;
					if(!fld.Function && !fld.GroupBy)
						runRow[fld.TrueName] = 0;
				}
				data.Tables[tableName].Rows.Add(runRow);
			}

		    // Adds a table named after the group column plus "s" and links it to the detail rows.
		    DataSet newData = SetDataRelations(data,mainTable,tableName);

			for(int i=0; i < excelFormat.Fields.Count; i++)
			{
				ExcelField fld = (ExcelField)excelFormat.Fields[i];

				// Group fields are skipped because the parent table already holds that column;
				// plain fields show the largest child value as text, and function fields show
				// their aggregate as a Double.
				if(!fld.Function && !fld.GroupBy)
					newData.Tables[mainTable + "s"].Columns.Add(fld.TrueName,typeof(string),"Max(Child." + fld.TrueName + ")");

				if(fld.Function)
					newData.Tables[mainTable + "s"].Columns.Add(fld.TrueName,typeof(System.Double),fld.strFunction + "(Child." + fld.TrueName + ")");

			}
			return newData.Tables[mainTable + "s"].DefaultView;
		}

		/// <summary>
		/// For colName "Region", this adds the table "Regions" and the relation "drRegion". The
		/// relation requires unique parent values, which GetDistinctDataView provides. A second
		/// call with the same column fails because the table name already exists.
		/// </summary>
		public DataSet SetDataRelations(DataSet data, string colName, string tableName)
		{
			DataView dv = data.Tables[tableName].DefaultView;
			DataTable hdt = GetDistinctDataView(dv,colName,tableName);
			data.Tables.Add(hdt);
			data.Relations.Add("dr" + colName, data.Tables[colName + "s"].Columns[colName],data.Tables[tableName].Columns[colName]);

			return data;
		}

		/// <summary>
		/// Pivots the data: one column per distinct level-1 x-axis value, one row per distinct
		/// level-1 y-axis value, and each cell holding the aggregate of the level-2 x-axis field
		/// over the rows that match both values.
		/// </summary>
		private void CreateCrossTabTable(DataSet data, string tableName)
		{
			DataTable crosstab = new DataTable("crosstab");
	
			// Distinct values come back sorted, so the columns appear in ascending order of the
			// x-axis field.
			DataTable horiz = GetDistinctDataView(data.Tables[tableName].DefaultView,Formatter.GetXAxisTab(1),"Excel");

			CrossTabValues = new ArrayList();
			
			// The corner column shows blank; a name of only white space is refused by data binding.
			crosstab.Columns.Add("&nbsp;");
			
			int xAxisLevelMax = Formatter.XAxisMax;

			for(int intCol=0; intCol < horiz.Rows.Count; intCol++)
				crosstab.Columns.Add(horiz.Rows[intCol][Formatter.GetXAxisTab(1)].ToString());

			if(xAxisLevelMax > 2)
			{
				int maximum = crosstab.Columns.Count * xAxisLevelMax -1;
				object[] temp = new object[crosstab.Columns.Count * xAxisLevelMax -1];

				for(int intTemp = xAxisLevelMax-1; intTemp < maximum; intTemp ++)
					temp[intTemp] = Formatter.GetXAxisTab(intTemp);
			}

			DataTable vert = GetDistinctDataView(data.Tables[tableName].DefaultView,Formatter.GetYAxisTab(1),"Excel");
			
			for(int intRow=0; intRow < vert.Rows.Count; intRow++)
			{
				object[] row = new object[crosstab.Columns.Count];
				// Labels and cell values are HTML-encoded because the cells are rendered as HTML,
				// which can also include links.
				row [0] = HttpUtility.HtmlEncode(vert.Rows[intRow][Formatter.GetYAxisTab(1)].ToString());

				
				// The aggregate comes from the level-2 x-axis field and falls back to Sum when
				// none is set.
				string strFunction = Formatter.GetFieldByName(Formatter.GetXAxisTab(2)).strFunction;

				if(strFunction == null || strFunction == "")
					strFunction = "Sum";


				for(int intCol=1;intCol < crosstab.Columns.Count;intCol ++)
				{
					// Both values have their quotes doubled; UserCrossTabCritera is appended as
					// is, so it must begin with its own AND or OR to keep the expression valid.
					string filter = Formatter.GetXAxisTab(1) + "='" +  crosstab.Columns[intCol].ColumnName.Replace("'", "''") + "' AND " + Formatter.GetYAxisTab(1) + "='"  +  vert.Rows[intRow][Formatter.GetYAxisTab(1)].ToString().Replace("'", "''") + "' " + Formatter.UserCrossTabCritera;

					// The filter is turned into ASCII bytes, then Base64, then URL-encoded so it
					// fits in a query string; non-ASCII characters become "?".
					ASCIIEncoding ae = new ASCIIEncoding();
					byte[] b = ae.GetBytes(filter);
					String u = Convert.ToBase64String(b, 0, b.Length);

					// "&action" is appended directly, so DrillDownLink must already contain a
					// query string.
					string link= "<a href='"  + Formatter.DrillDownLink + "&action=ctdrilldown&cond=" + HttpUtility.UrlEncode(u) + "'>";

					try
					{
						// With a content value set, only cells that pass the comparison are
						// filled; the rest stay empty, as they do for an unknown operator.
						if(Formatter.CTContentValue != "")
						{
							switch (Formatter.CTContentOperator)
							{
								case "=":
									// "=" compares text: a Sum that prints as "12" matches a
									// content value of "12" but not "12.0".
									if(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString() == Formatter.CTContentValue)
										if(Formatter.crosstabdrilldown)
											row[intCol] = link + HttpUtility.HtmlEncode(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString()) + "</a>";
										else
											row[intCol] = HttpUtility.HtmlEncode(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString());
									break;
								case ">":
									if(Convert.ToDouble(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString()) > Convert.ToDouble(Formatter.CTContentValue))
										if(Formatter.crosstabdrilldown)
											row[intCol] = link + HttpUtility.HtmlEncode(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString()) + "</a>";
										else
											row[intCol] = HttpUtility.HtmlEncode(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString());
									break;
								case "<":
									if(Convert.ToDouble(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString()) < Convert.ToDouble(Formatter.CTContentValue))
										if(Formatter.crosstabdrilldown)
											row[intCol] = link + HttpUtility.HtmlEncode(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString()) + "</a>";
										else
											row[intCol] = HttpUtility.HtmlEncode(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString());
									break;
							}
						}
						else
							if(Formatter.crosstabdrilldown)
							row[intCol] = link + HttpUtility.HtmlEncode(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString()) + "</a>";
							else
								row[intCol] = HttpUtility.HtmlEncode(data.Tables[tableName].Compute(strFunction + "(" + Formatter.GetXAxisTab(2) + ")",filter).ToString());
					}
					catch(Exception )
					{
						// If the aggregate fails, for example Sum over a text column, Max is tried
						// instead, since it also works on strings. This fallback ignores the
						// content filter and the link.
						try
						{
							row[intCol] = HttpUtility.HtmlEncode(data.Tables[tableName].Compute("Max(" + Formatter.GetXAxisTab(2) + ")",filter).ToString());
						}
						catch(Exception )
						{
							row[intCol] = "Invalid Field";
						}
					}
				}
				crosstab.Rows.Add(row);
			}
			bindingObject = crosstab;
		}

		/// <summary>
		/// Returns a one-column table named colName plus "s" that holds each distinct value once,
		/// in sorted order. The filter and sort of the incoming view are ignored, because it reads
		/// the underlying table.
		/// </summary>
		private DataTable GetDistinctDataView(DataView data, string colName, string tableName)
		{
			string currentVal = "";

			DataTable copy = data.Table.Clone();
			copy.TableName = colName + "s";

			// remove all columns except the one being requiested for dictinct
			for(int x=0; x < copy.Columns.Count; x++)
			{
				if(copy.Columns[x].ColumnName != colName)
				{
					// Stepping back after RemoveAt keeps the column that shifts into this index
					// from being skipped.
					copy.Columns.RemoveAt(x);
					x--;
				}
			}

			DataView dvCopy = new DataView(data.Table);
			// Sorting places equal values next to each other, so comparing each value with the
			// previous one is enough to find distinct values.
			dvCopy.Sort = colName;

			// loop through the data the the column,  check if the current maximum is the same record
			foreach (DataRowView dr in dvCopy)
			{
				// Because the comparison starts from "", values that print as empty, including
				// DBNull, are never imported.
				if (dr[colName].ToString() != currentVal)
				{
					copy.ImportRow(dr.Row);
					currentVal = dr[colName].ToString();
				}
			}
			return copy;
		}

		/// <summary>
		/// Writes the header line and then every remaining reader row as CSV. The reader is
		/// drained, so a second call writes only the headers. For example, He said "hi", becomes
		/// "He said ""hi""," with quotes. Header names are written unquoted.
		/// </summary>
		public string Write(string filePath)
		{
			StringBuilder export = new StringBuilder();

			string[] h = (string[])Headers.ToArray(typeof(string));

			export.Append(String.Join(",",h) + "\n");
			while(CurReader.Read())
			{
				for (int i = 0; i < CurReader.FieldCount; i++)
				{

					// a value holding a comma, quote or line break is quoted, its quotes doubled
					string val = CurReader.GetValue(i).ToString().Trim();
					if(val.IndexOfAny(",\"\r\n".ToCharArray()) != -1)
						val = "\"" + val.Replace("\"", "\"\"") + "\"";
					export.Append(val);
					if(i == CurReader.FieldCount-1)
						export.Append("\n");
					else
						export.Append(",");
				}
			}
			
			// CreateText overwrites any existing file; the method always returns "DONE".
			StreamWriter writer = File.CreateText(filePath);
			writer.Write(export.ToString());
			writer.Close();
			return "DONE";
		}
		/// <summary>
		/// Appends each column's display name to Headers; calling it twice duplicates the header
		/// line. It always returns 1.
		/// </summary>
		public int CreateHeaders()
		{
			for (int i = 0; i < CurReader.FieldCount; i++)
				Headers.Add(Formatter.GetFriendlyName(CurReader.GetName(i)));

			return 1;
		}
	}
}
