/*
 * Holds a whole report definition read from XML: the SQL source and its type, name and
 * description, the cross-tab, running-total and cross-tab-link flags, and lists of ExcelField and
 * SPParam. Most members scan those lists in order and return the first match, or "" or null when
 * nothing matches. ExcelDataReader reads these flags and calls the helpers to filter, sort, group
 * and pivot. A definition can be saved as a binary .cxl file keyed by a Guid and read back through
 * a binder that admits only the report types.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
namespace briberix
{
	/// <summary>
	/// Excel Formatter class holds all information about an Excel Report
	/// (Name,Description,Sql, Fields and Params)
	/// this information is loaded from an XML file
	/// </summary>
	/// 
	[Serializable()]
	public class ExcelFormatter
	{
		public string SQLType;
		public string SQL;
		public string Name;
		public string Description;
		public ArrayList Fields;
		public ArrayList Parameters;
		public string DrillDownLink = "";
		public bool CrossTab = false;
		public bool RunTotal = false;
		/// <summary>
		/// Appended as is to every cross-tab cell filter.
		/// </summary>
		public string UserCrossTabCritera = "";
		/// <summary>
		/// One of "=", "&gt;" or "&lt;"; used only when CTContentValue is not "".
		/// </summary>
		public string CTContentOperator = "";
		public string CTContentValue = "";
		public bool crosstabdrilldown = false;
		/// <summary>
		/// When not "", forces drill-down mode and becomes the entire row filter.
		/// </summary>
		public string Condition = "";

		/// <summary>
		/// The SQL type, SQL name, SpreadSheet name and Description must all be present, or the
		/// lookups below throw. External references in the file are not resolved.
		/// </summary>
		public ExcelFormatter(string filePath)
		{
			Fields = new ArrayList();
			Parameters = new ArrayList();

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(filePath);

			SQLType = doc.SelectSingleNode("//SQL/@type").Value;
			SQL =  doc.SelectSingleNode("//SQL/@name").Value;
			Name =  doc.SelectSingleNode("//SpreadSheet/@name").Value;
			Description =  doc.SelectSingleNode("//Description").InnerText;

			if(doc.SelectSingleNode("//SQL/@crosstab") != null)
				CrossTab = true;

			if(doc.SelectSingleNode("//Fields/@runtotal") != null)
				RunTotal = true;


			if(doc.SelectSingleNode("//SQL/@crosstabdrilldown") != null)
				crosstabdrilldown = true;

		
			// "//Field" matches at any depth, in document order, which sets the field order.
			XmlNodeList fields = doc.SelectNodes("//Field");
			foreach (XmlNode n in fields)
			Fields.Add(new ExcelField(n));

			XmlNodeList parameters = doc.SelectNodes("//Param");
			foreach (XmlNode n in parameters)
			Parameters.Add(new SPParam(n));

		}
		/// <summary>
		/// Any load or lookup failure returns an error label instead of throwing.
		/// </summary>
		public static string GetXMLName(string filepath)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(filepath);
				string name = doc.SelectSingleNode("//SpreadSheet/@name").Value;
				return name;
			}
			catch(Exception)
			{
				return "ERROR IN : " + filepath;
			}
		}

		/// <summary>
		/// Returns "" on any failure.
		/// </summary>
		public static string GetXMLDescription(string filepath)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(filepath);
				string description =  doc.SelectSingleNode("//Description").InnerText;
				return description;
			}
			catch(Exception)
			{
				return "";
			}
		}

		public Guid Save(string path)
		{
			return Save(path,Guid.NewGuid().ToString());
		}

		/// <summary>
		/// curid must parse as a Guid or a FormatException is thrown. The file is created or
		/// overwritten at path\&lt;guid&gt;.cxl, and the directory is created if needed.
		/// </summary>
		public Guid Save(string path, string curid)
		{
			// create a new guid for the file name if this is a new one
			Guid id = new Guid(curid);

			// save or update the file to disk
			FileStream file = null;
			if(Directory.Exists(path))
				file = File.Create(path + "\\" + id.ToString() + ".cxl");
			else
			{
				Directory.CreateDirectory(path);
				file = File.Create(path + "\\" + id.ToString() + ".cxl");
			}
			
			BinaryFormatter formatter = new BinaryFormatter();
			// Serializes the whole object, including its field and parameter lists.
			formatter.Serialize(file,this);
			file.Close();

			return id;
		}

		public static ExcelFormatter Load(string path, Guid id)
		{
			// load from dis
			FileStream file = File.Open(path + "\\" + id.ToString() + ".cxl",FileMode.Open,FileAccess.Read);
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Binder = new SavedReportBinder();
			ExcelFormatter result;
			try
			{
				result = (ExcelFormatter)formatter.Deserialize(file);
			}
			finally
			{
				file.Close();
			}

			return result;
		}

		// only the report types may be read back from a saved file
		private sealed class SavedReportBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(ExcelFormatter).FullName)
					return typeof(ExcelFormatter);
				if (typeName == typeof(ExcelField).FullName)
					return typeof(ExcelField);
				if (typeName == typeof(SPParam).FullName)
					return typeof(SPParam);
				if (typeName == typeof(ArrayList).FullName)
					return typeof(ArrayList);
				throw new SerializationException("Unexpected type in saved report: " + typeName);
			}
		}

		public static void DeleteSavedFile(string path, Guid id)
		{
			File.Delete(path + "\\" + id.ToString() + ".cxl");
		}
		
		/// <summary>
		/// Case-insensitive, first match wins; returns "" when nothing matches, and null for a
		/// parameter whose value was never set.
		/// </summary>
		public string GetParameterValue(string paramName)
		{			
			for (int i = 0; i < Parameters.Count; i++)
			{
				SPParam param = (SPParam) Parameters[i];

				if (param.Name.ToLower() == paramName.ToLower()) 
					return param.Value;
			}
			return "";
		}

		/// <summary>
		/// Levels 1 to 3 map to the primary, secondary and tertiary drill flags; any other level
		/// returns "".
		/// </summary>
		public string GetDrill(int level) 
		{			
			for (int i = 0; i < Fields.Count; i++)
			{
				ExcelField field = (ExcelField) Fields[i];

				if ((field.primaryDrill && level == 1) || (field.secondaryDrill && level == 2) || (field.tertiaryDrill && level == 3))
					return field.TrueName;
			}
			return "";
		}

		/// <summary>
		/// If Region has x level 1 and Amount has level 2, level 1 returns "Region". Returns null
		/// outside cross-tab mode or when no field matches; level 0 returns the first field not on
		/// the axis.
		/// </summary>
		public string  GetXAxisTab(int iLevel)
		{
			if(CrossTab)
			{
					for (int i = 0; i < Fields.Count; i++)
					{
						ExcelField field = (ExcelField) Fields[i];

						if (field.xaxisLevel == iLevel)
							return field.TrueName;
					}
				return null;
			}
			else
			   return null;
		}
		public string  GetYAxisTab(int iLevel)
		{
			if(CrossTab)
			{
				for (int i = 0; i < Fields.Count; i++)
				{
					ExcelField field = (ExcelField) Fields[i];

					if (field.yaxisLevel == iLevel)
						return field.TrueName;
				}
				return null;
			}
			else
			   return null;
		}
		
		public string GetPrimaryValue()
		{
			for (int i = 0; i < Fields.Count; i++)
			{
				ExcelField field = (ExcelField) Fields[i];

				if (field.primaryValue)
					return field.TrueName;
			}
			return "";
		}

		public string GetDrillKey(int level)
		{
			for (int i = 0; i < Fields.Count; i++)
			{
				ExcelField field = (ExcelField) Fields[i];

				if ((field.primaryKey && level == 1) || (field.secondaryKey && level == 2) || (field.tertiaryKey && level == 3))
					return field.TrueName;
			}
			return "";
		}

		/// <summary>
		/// Sets every parameter with a matching name, ignoring case; unknown names are ignored.
		/// </summary>
		public void SetParameterValue(string paramName, string paramValue)
		{
			for (int i = 0; i < Parameters.Count; i++)
			{
				SPParam param = (SPParam) Parameters[i];

				if (param.Name.ToLower() == paramName.ToLower()) 
					param.Value = paramValue;
			}
		}
		/// <summary>
		/// Keeps a column when a field of that name is not hidden and is either not drill-down-only
		/// or drill-down mode is on. Columns with no field definition return false.
		/// </summary>
		public bool showHideSPField(string ColName, bool DrillDown)
		{
			for (int i = 0; i < Fields.Count; i++)
			{
				ExcelField field = (ExcelField) Fields[i];

				if (field.TrueName.ToLower() == ColName.ToLower() && !field.Hide)
					if(!field.DrillDown)
						return true;
					else
						if(DrillDown)
							return true;
			}
			return false;
		}
		// Loads all the parameter values into a dataReader parameter object
		public void LoadParamaters(SqlCommand com)
		{
			// load each paramater into the data reader
			for(int i=0; i < Parameters.Count; i++)
			{
				SPParam param = (SPParam)Parameters[i];

				if(!param.SQLIgnore)
				com.Parameters.Add("@" + param.Name,param.Value);
			}
		}

		/// <summary>
		/// Case-insensitive; unknown types return "".
		/// </summary>
		public string BuildSQL()
		{
			switch(SQLType.ToLower())
			{
				case "view":
				case "table":
					return BuildTableSQL();
				case "sp":
				case "stored procedure":
				case "storedprocedure":
					return BuildStoredProcedureSQL();
			}
			return "";
		}

		/// <summary>
		/// Name ASC and Amount DESC give "Name ASC, Amount DESC". Hidden fields are left out, and
		/// drill-down-only fields count only in drill-down mode.
		/// </summary>
		public string BuildSortString(bool drilldown)
		{
			string sort = "";
			// loop through the ArrayList and concact an order by sql string
			for(int i=0; i < Fields.Count; i++)
			{
				ExcelField fld = (ExcelField)Fields[i];

				if(fld.Sort != "" && !fld.Hide)
					if (!fld.DrillDown || drilldown)
						sort = sort + fld.TrueName + " " + fld.Sort + ", ";
			}

			if(sort != "")
				return sort.Substring(0,sort.Length - 2);
			else
				return "";

		}
		/// <summary>
		/// Needs at least one visible field; otherwise the Substring call throws. SQL is used as
		/// the FROM source, and drill-down-only fields are included here.
		/// </summary>
		private string  BuildTableSQL()
		{
			string fields = "";
			string sort = "";
			for(int i=0; i < Fields.Count; i++)
			{
				ExcelField fld = (ExcelField)Fields[i];
				if(!fld.Hide)
				{
				fields = fields + fld.TrueName + ", ";

				if(fld.Sort != "")
					sort = sort + fld.TrueName + " " + fld.Sort + ", ";
				}
			}

			string sql = "SELECT " + fields.Substring(0,fields.Length - 2) + " FROM " + SQL;
			
			if(sort != "")
				sql = sql + " ORDER BY " + sort.Substring(0,sort.Length - 2);

			return sql;		
		}
		public string BuildStoredProcedureSQL()
		{
			return "";
		}

		/// <summary>
		/// Case-insensitive; returns null when no field matches.
		/// </summary>
		public ExcelField GetFieldByName(string fieldName)
		{
			for(int i = 0; i < Fields.Count; i++)
			{
				ExcelField fld = (ExcelField)Fields[i];

				if(fld.TrueName.ToLower() == fieldName.ToLower())
					return fld;
			}
			return null;
		}
		/// <summary>
		/// The index counts only visible fields. With A hidden, B plain and C drill-down-only,
		/// index 1 returns C in drill-down mode and null otherwise.
		/// </summary>
		public ExcelField GetVisibleField(int FieldIndex, bool drilldown)
		{
			int index = 0;
			try
			{
				for(int i = 0; i < Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)Fields[i];
					if(drilldown)
					{
						if(!fld.Hide)
						{
							if(index == FieldIndex)
								return fld;
							index ++;
						}
					}
					else
					{
						if(!fld.Hide && !fld.DrillDown)
						{
							if(index == FieldIndex)
								return fld;
							index ++;
						}							
					}
				}
			}
			catch(Exception)
			{}
			return null;
		}

		/// <summary>
		/// Falls back to the raw column name when no field matches.
		/// </summary>
		public string GetFriendlyName(string fieldName)
		{
			for(int i = 0; i < Fields.Count; i++)
			{
				ExcelField fld = (ExcelField)Fields[i];

				if(fld.TrueName.ToLower() == fieldName.ToLower())
					return fld.DisplayName;
			}
			return fieldName;
		}

		/// <summary>
		/// A Sort of "ASC" with no condition gives "  (ASC)"; the sort and condition are joined
		/// directly, and it returns "" when neither is set.
		/// </summary>
		public string GetAddOnString(string fieldName)
		{
			for(int i = 0; i < Fields.Count; i++)
			{
				ExcelField fld = (ExcelField)Fields[i];
		
				if(fld.TrueName.ToLower() == fieldName.ToLower())
				{
					string output = "";
					if(fld.Sort != null && fld.Sort != "")
						output = output + fld.Sort.Trim();
					if(fld.Condition != null && fld.Condition != "")
						output = output + fld.Condition.Trim();
					if(output != "")
						output = "  (" + output + ")";

					return output;
				}
			}
			return "";
		}
		public bool HGroupBy
		{
			get
			{
				for(int i = 0; i < Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)Fields[i];
			
					if(fld.HGroupBy)
						return true;
				}
				return false;
			}
		}
		/// <summary>
		/// The highest x-axis level among the fields, or 0 when none is set.
		/// </summary>
		public int XAxisMax
		{
			get
			{
				int max =0;

				for(int i = 0; i < Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)Fields[i];
					if(fld.xaxisLevel > max)
						max = fld.xaxisLevel;
				}
				return max;
			}
		}

		public string HGroupByCol
		{
			get
			{
				for(int i = 0; i < Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)Fields[i];
			
					if(fld.HGroupBy)
						return fld.TrueName;
				}
				return "";
			}
		}

		public bool GroupBy
		{
			get
			{
				for(int i = 0; i < Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)Fields[i];
			
					if(fld.GroupBy)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The first group field's name; CreateRelationalDataTable builds the parent table name
		/// from it.
		/// </summary>
		public string GroupByCol
		{
			get
			{
				for(int i = 0; i < Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)Fields[i];
			
					if(fld.GroupBy)
						return fld.TrueName;
				}
				return "";
			}
		}

		/// <summary>
		/// Each of these list properties builds a new list on every call, in definition order.
		/// </summary>
		public ArrayList SelectableFields
		{
			get
			{
				ArrayList retlist = new ArrayList();

				for(int i = 0; i < Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)Fields[i];
			
					if(fld.Selectable)
						retlist.Add(fld);
				}
				return retlist;
			}
		}

		public ArrayList SortFields
		{
			get
			{
				ArrayList retlist = new ArrayList();

				for(int i = 0; i < Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)Fields[i];
			
					if(fld.Sortable)
						retlist.Add(fld);
				}
				return retlist;
			}
		}

		public ArrayList SystemControls
		{
			get
			{
				ArrayList retlist = new ArrayList();

				for(int i=0; i < Parameters.Count; i++)
				{
					SPParam param = (SPParam)Parameters[i];
					if(param.SystemType)
						retlist.Add(param);
				}
				return retlist;
			}
		}

		public ArrayList CustomControls
		{
			get
			{
				ArrayList retlist = new ArrayList();

				for(int i=0; i < Parameters.Count; i++)
				{
					SPParam param = (SPParam)Parameters[i];
					if(param.CustomType)
						retlist.Add(param);
				}
				return retlist;
			}
		}

		public ArrayList CriteriaFields
		{
			get
			{
				ArrayList retlist = new ArrayList();

				for(int i = 0; i < Fields.Count; i++)
				{
					ExcelField fld = (ExcelField)Fields[i];
			
					if(fld.Criteria)
						retlist.Add(fld);
				}
				return retlist;
			}
		}
	}
}
