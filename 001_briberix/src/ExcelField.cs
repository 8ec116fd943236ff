/*
 * Holds one report column's settings, read from a Field element. The name attribute is the column
 * name and the inner text is the label; most options are switched on just by the presence of an
 * attribute. ExcelFormatter keeps a list of these and scans it to decide sorting, visibility,
 * grouping, drill levels and cross-tab axes. It is serializable so saved reports can store it.
 */
using System;
using System.Xml;

namespace briberix
{
	/// <summary>
	/// Excel field Type holds information about a fields presentational attributes 

	/// </summary>
	/// 
	[Serializable()]
	public class ExcelField
	{
		/// <summary>
		/// The column name used directly in SELECT text, row filters and DataTable expressions.
		/// </summary>
		public string TrueName;
		public string DisplayName;
		public bool Sortable = false;
		public bool Selectable = false;
		public bool Criteria = false;
		/// <summary>
		/// Either "ASC", "DESC" or the sort attribute's text; "" means the field is unsorted.
		/// </summary>
		public string Sort = "";
		/// <summary>
		/// Null or "" means no condition; otherwise it is a full clause built by SetCondition.
		/// </summary>
		public string Condition = null;
		public bool Hide = false;
		public bool GroupBy = false;
		public bool Function = false;
		/// <summary>
		/// The aggregate name placed before "(" in DataTable expressions, such as "Sum".
		/// </summary>
		public string strFunction = "";
		public bool HGroupBy = false;
		public bool DrillDown = false;
		public bool primaryValue = false;
		public bool primaryKey = false;
		public bool primaryDrill = false;
		public bool secondaryDrill = false;
		public bool	tertiaryDrill = false;
		public int RunTotalHolder = 0;
		public bool	tertiaryKey = false;
		public bool	secondaryKey = false;
		/// <summary>
		/// 0 means the field is not on the axis; on the x-axis, level 1 supplies the columns and
		/// level 2 the aggregated value.
		/// </summary>
		public int xaxisLevel = 0;
		public int yaxisLevel = 0;
		public string format = "n";


		public ExcelField (XmlNode node)
		{
			Load(node);
		}

		/// <summary>
		/// Matches exact strings only, including the spelling "Sort Desending"; "Condition" and
		/// unknown actions change nothing.
		/// </summary>
		public void SetAction(string action)
		{
			switch (action)
			{
				case "Sort Ascending":
					Sort = "ASC";
					break;
				case "Sort Desending":
					Sort = "DESC";
					break;
				case "Hide":
					Hide = true;
					break;
				case "Condition":
					break;
			}
		}

		/// <summary>
		/// With TrueName Amount, oper "&gt;" and val 5, this gives "Amount &gt; '5'"; single quotes
		/// in the value are doubled and null becomes ''.
		/// </summary>
		public void SetCondition(string oper, string val)
		{
			Condition = TrueName + " " + oper + " '" + (val == null ? "" : val.Replace("'", "''")) + "'";
		}

		public ExcelField()
		{
		}
		public bool Load(XmlNode node)
		{
			// The name attribute is required; if it is missing, this line throws a
			// NullReferenceException.
			TrueName = node.Attributes["name"].Value;
			DisplayName = node.InnerText;

			if(node.Attributes["sort"] != null)
			{
				Sortable = true;

				// sort="1" marks the field sortable without an initial order; any other value
				// becomes the sort direction.
				if(node.Attributes["sort"].Value != "1")
					Sort = node.Attributes["sort"].Value;
			}
				
			if(node.Attributes["selectable"] != null)
				Selectable = true;

			if(node.Attributes["criteria"] != null)
				Criteria = true;


			if(node.Attributes["groupby"] != null)
				GroupBy = true;

			if(node.Attributes["hgroupby"] != null)
				HGroupBy = true;

			if(node.Attributes["sum"] != null)
			{
				Function = true;
				strFunction = "Sum";
			}

			if(node.Attributes["primaryValue"] != null)
				primaryValue = true;

			if(node.Attributes["primaryDrill"] != null)
				primaryDrill = true;

			if(node.Attributes["primaryKey"] != null)
				primaryKey = true;

			if(node.Attributes["secondaryKey"] != null)
				secondaryKey = true;

			if(node.Attributes["tertiaryKey"] != null)
				tertiaryKey = true;

			if(node.Attributes["secondaryDrill"] != null)
				secondaryDrill = true;

			if(node.Attributes["tertiaryDrill"] != null)
				tertiaryDrill = true;

			// Read after "sum", so an explicit function wins when both attributes are present.
			if(node.Attributes["function"] != null)
			{
				Function = true;
				strFunction = node.Attributes["function"].Value;
			}

			if(node.Attributes["drilldown"] != null)
				DrillDown = true;

			if(node.Attributes["format"] != null)
				format = node.Attributes["format"].Value;

			// Convert.ToInt32 throws when the level is not numeric.
			if(node.Attributes["xaxislevel"] != null)
				xaxisLevel = Convert.ToInt32(node.Attributes["xaxislevel"].Value);

			if(node.Attributes["yaxislevel"] != null)
				yaxisLevel = Convert.ToInt32(node.Attributes["yaxislevel"].Value);

			return true;
		}
	}
}
