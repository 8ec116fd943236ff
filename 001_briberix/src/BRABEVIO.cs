/*
 * Holds a late-bound COM wrapper, the report parameter controls and a few helper pages.
 * COMClassInstance creates a class by ProgID, calls its members through reflection and releases
 * the COM object on Dispose. The parameter controls derive from BRABEVIOWebControl. BRABEVIOLoad
 * fills their dropdowns from the database for a given user and open connection, restoring earlier
 * choices from request cookies, and BRABEVIOSetValue writes the selections into a formatter's
 * parameters. The remaining classes render a calendar picker, a cross-tab field list and an
 * expandable tree as HTML.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;


namespace briberix
{
	#region BRABEVIO Common and Supporting Classes

	#region COMClassInstance
	/// <summary>
	/// Instantiates a COM component from within .NET
	/// </summary>
	public class COMClassInstance : IDisposable
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public COMClassInstance()
		{ }


		/// <summary>
		/// Constructor given a class name.
		/// </summary>
		public COMClassInstance(string className)
		{
			// Create throws when the class cannot be resolved or instantiated, so an instance
			// built by this constructor always holds a live object.
			Create(className);
		}


		/// <summary>
		/// Destructor.
		/// </summary>
		~COMClassInstance() 
		{
			Dispose();
		}
		#region Public properties


		/// <summary>
		/// Gets the underlying COM type.
		/// </summary>
		public Type COMType
		{
			get { return m_comType; }
		}


		/// <summary>
		/// Gets the underlying COM instance.
		/// </summary>
		public object COMInstance
		{
			get { return m_comInstance; }
		}
		#endregion


		/// <summary>
		/// Create an instance of the COM class.
		/// </summary>
		/// <param name="className">String containing name of COM class.</param>
		/// <returns>true if successfully created, false if not.</returns>
		public bool Create(string className)
		{
			// Initialize the object.
			Dispose();
			// Create first releases any object already held, then clears the flag so that a later
			// Dispose releases the new object. Without this reset, Dispose(bool) would see
			// m_disposed still true and skip the release.
			m_disposed = false;

			// Create the late bound object; where there is no COM activation, the class is taken by
			// its full name from the assembly named after its library.
			try
			{
				m_comType = Type.GetTypeFromProgID(className);
			}
			catch (NotImplementedException)
			{
				// For "BRABEVIOAdminLib.CWebDSN" this requests type "BRABEVIOAdminLib.CWebDSN,
				// BRABEVIOAdminLib". A class name with no dot makes Substring throw
				// ArgumentOutOfRangeException.
				m_comType = Type.GetType(className + ", " + className.Substring(0, className.IndexOf('.')));
			}

			// GetTypeFromProgID returns null for an unregistered ProgID and Type.GetType returns
			// null for an unknown type, so both lookups end up at this check.
			if(m_comType==null)
			{
				m_comType     = null;
				m_comInstance = null;
				throw new Exception("Unable to get COM class '" + className + "' type information. It may not be registered.");
			}

			m_comInstance = Activator.CreateInstance(m_comType);

			// Check if it was allocated (use the type since collections don't).
			if(m_comInstance==null) 
			{
				m_comType     = null;
				m_comInstance = null;
				throw new Exception("Unable to instantiate COM class '" + className + "'");
			}

			return true;
		}


		/// <summary>
		/// Gets the value of a property on the object.
		/// </summary>
		/// <param name="propertyName">Name of the property whose value is to be obtained.</param>
		/// <returns>The property value, of null if a failure occurs.</returns>
		public string GetProperty(string propertyName)
		{
			if(m_comType==null || m_comInstance==null)
				return null;
			
			try 
			{
				// The cast means a property whose value is not a string raises
				// InvalidCastException. The catch turns that into null, the same result as a
				// missing property or a COM error.
				return (string) m_comType.InvokeMember(propertyName,
					BindingFlags.GetProperty,
					null,
					m_comInstance,
					null);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Substitutes defaultValue whenever the one-argument form returns null, so a missing
		/// property, a failed call and a non-string value all yield the default.
		/// </summary>
		public string GetProperty(string propertyName, string defaultValue)
		{
			string result = GetProperty(propertyName);

			if(result==null) 
				return defaultValue;
			else
				return result;
		}


		/// <summary>
		/// Invokes a method.
		/// </summary>
		public object InvokeMember(string methodName, object[] parameters)
		{
			// Unlike the property helpers, a method call on an uncreated or disposed wrapper
			// throws. Exceptions raised inside the invoked method also reach the caller, wrapped
			// by reflection in TargetInvocationException.
			if(m_comType==null || m_comInstance==null) {
				throw new Exception("InvokeMember has been called a COM Class that has not been created.");
			}

			return m_comType.InvokeMember(methodName, BindingFlags.InvokeMethod, null, m_comInstance, parameters);
		}


		/// <summary>
		/// Sets the value of a property on the object.
		/// </summary>
		/// <param name="propertyName">Name of the property whose value is to be set.</param>
		/// <param name="propertyValue">New value of the property to be set.</param>
		/// <returns>true if set, false if a failure occurred.</returns>
		public bool SetProperty(string propertyName, string propertyValue)
		{
			// Returns false both when no object is held and when setting the property fails. The
			// value is always passed as a single string argument.
			if(m_comType==null || m_comInstance==null)
				return false;
			
			try 
			{
				m_comType.InvokeMember(propertyName,
					BindingFlags.SetProperty,
					null,
					m_comInstance,
					new object[] {propertyValue});
			}
			catch
			{
				return false;
			}
			return true;
		}

		#region IDisposable Members

		/// <summary>
		/// Releases the COM object at once and suppresses finalization, so the finalizer does not
		/// run for this instance afterwards.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose pattern
		/// </summary>
		private void Dispose(bool disposing)
		{
			// The m_disposed guard makes repeated Dispose calls release the COM object only once.
			// Create resets the flag after its own Dispose call.
			if(!m_disposed)
			{
				if(disposing)
				{
					// ReleaseComObject decrements the runtime callable wrapper's reference count,
					// so COMInstance must not be used after this.
					if(m_comInstance!=null) 
						Marshal.ReleaseComObject(m_comInstance);
						
					m_comType     = null;
					m_comInstance = null;
				}
			}

			m_disposed = true;
		}
		#endregion

		#region Private data members
		/// <summary>
		/// Both fields are null until Create succeeds and again after Dispose. The invoke and
		/// property helpers check them before calling into the object.
		/// </summary>
		private Type   m_comType     = null;
		private object m_comInstance = null;
		private bool   m_disposed    = false;
		#endregion

	}
	#endregion COMClassInstance

	#endregion BRABEVIO Common and Supporting Classes
}

namespace briberix.BRABEVIOComponents
{
	#region BRABEVIO Local WebControls

	/// <summary>
	/// base web control for report parameters
	/// </summary>
	public class BRABEVIOWebControl : System.Web.UI.UserControl
	{
		/// <summary>
		/// Derived parameter controls override this to fill their dropdowns from the database,
		/// using the user and an open connection. The base does nothing, so a control with no data
		/// needs no override.
		/// </summary>
		public virtual void BRABEVIOLoad(BRABEVIOUser user, SqlConnection oconn)
		{
		}

		/// <summary>
		/// Lets a control rewrite values in an ExcelFormatter's parameter list from its own
		/// selections. The base leaves them unchanged.
		/// </summary>
		public virtual void BRABEVIOSetValue(ExcelFormatter format)
		{
		}
	}

	/// <summary>
	/// web control for parameter deviations from standard parameters
	/// </summary>
	public class paramYear : briberix.BRABEVIOComponents.BRABEVIOWebControl
	{
		protected System.Web.UI.HtmlControls.HtmlSelect ReportYear;
		/// <summary>
		/// Set as "1/01/yyyy" and "12/31/yyyy" for the chosen year. The year comes from the
		/// DateStart cookie, or from the current year when that cookie is absent.
		/// </summary>
		public string cDateStart;
		public string cDateEnd;		
		private void Page_Load(object sender, System.EventArgs e)
		{
			
			// Holds the four-digit year taken from the cookie. It stays empty when there is no
			// DateStart cookie, which turns on the current-year default below.
			string iType = "";
			if(Request.Cookies["DateStart"] != null)
			{
				// Only the last four characters of the cookie are used, so "3/15/2021" gives
				// "1/01/2021" and "12/31/2021". A cookie value shorter than four characters makes
				// Substring throw.
				cDateStart = "1/01/" + Request.Cookies["DateStart"].Value.Substring(Request.Cookies["DateStart"].Value.Length - 4,4);
				cDateEnd = "12/31/" + Request.Cookies["DateStart"].Value.Substring(Request.Cookies["DateStart"].Value.Length - 4,4);
				iType = Request.Cookies["DateStart"].Value.Substring(Request.Cookies["DateStart"].Value.Length - 4,4);
			}
			// Offers every year from 1998 through the year after the current one, both ends
			// included.
			int i = 1998;
			ListItem tmp = null;
			while(i <= DateTime.Today.Year + 1)
			{
				tmp = new ListItem(i.ToString(),i.ToString());
				// A cookie year outside that range selects no item, yet cDateStart and cDateEnd
				// keep the cookie's year.
				if(i.ToString() == iType)
					tmp.Selected = true;
				// With no cookie year, the current year is preselected and also supplies the date
				// range.
				if(iType == "")
				{
					if(i == DateTime.Today.Year)
					{
						tmp.Selected = true;
						cDateStart = "1/01/" + i;
						cDateEnd = "12/31/" + i;	
					}
				}
				ReportYear.Items.Add(tmp);
				i++;
			}			
			// Hooks the client-side setAcctValues function to the dropdown's change event.
			ReportYear.Attributes.Add("onchange","setAcctValues(this)");			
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
			Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
	/// <summary>
	/// web control for parameter deviations from standard parameters
	/// </summary>
	public class paramDateRange : briberix.BRABEVIOComponents.BRABEVIOWebControl
	{
		#region Controls
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;		
		#endregion

		public string cDateStart = "";
		public string cDateEnd = "";
		public string cRange = "";
		public bool bSetDefault = false;
		/// <summary>
		/// Each end of the range comes from its own cookie or falls back to today's short date
		/// string, so a single missing cookie still leaves a value.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{			
			if(Request.Cookies["DateStart"] != null)
				this.cDateStart = Request.Cookies["DateStart"].Value;
			else
				this.cDateStart = DateTime.Today.ToShortDateString();
			if(Request.Cookies["DateEnd"] != null)
				this.cDateEnd = Request.Cookies["DateEnd"].Value;
			else
				this.cDateEnd = DateTime.Today.ToShortDateString();
			if(Request.Cookies["Range"] != null)
				cRange = Request.Cookies["Range"].Value;			
			// Only when none of the three cookies exists is the control flagged with bSetDefault
			// and range "2". cRange stays empty when the date cookies exist but the Range cookie
			// does not.
			if(Request.Cookies["Range"] == null && Request.Cookies["DateEnd"] == null && Request.Cookies["DateStart"] == null)
			{
				bSetDefault = true;					
				cRange = "2";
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}

	public class paramRateCode : briberix.BRABEVIOComponents.BRABEVIOWebControl
	{
		
		protected System.Web.UI.HtmlControls.HtmlSelect cRateCodeID;

		/// <summary>
		/// The rate code the dropdown starts on: the first row's code, replaced by the row matching
		/// the RateCode cookie. It stays null when the query returns no rows.
		/// </summary>
		public string startingValue;
		
		#region initialization
		/// <summary>
		/// Lists the rates in the STANDARD rate table, showing "code description" while posting
		/// only the code. The connection must be open with no other active reader.
		/// </summary>
		public override void BRABEVIOLoad(BRABEVIOUser user, SqlConnection conn)
		{			
			StringBuilder sSQL = new StringBuilder();
			sSQL.Append("SELECT BRABEVIORate.RateCode,  BRABEVIORate.Description  FROM   BRABEVIORate WHERE BRABEVIORate.RateTable = 'STANDARD'");			
			 			
			SqlCommand cmd = conn.CreateCommand();
			cmd.CommandText		= sSQL.ToString();
			

			SqlDataReader dr = cmd.ExecuteReader();
			bool bOneLeft = true;
			ListItem li = null;
			while(dr.Read())			
			{  				
				// bOneLeft is true only for the first row, so the default comes from whichever row
				// the query returns first; the query has no ORDER BY.
				if(bOneLeft)
				{
					startingValue = dr["RateCode"].ToString();
					bOneLeft = false;
				}				
				li = new ListItem(dr["RateCode"].ToString() + " " + dr["Description"].ToString(),dr["RateCode"].ToString());
				// A cookie match both selects the item and overrides the default. If no row
				// matches, the first row remains the starting value but no item is marked
				// selected.
				if(Request.Cookies["RateCode"] != null)
				{
					if(Request.Cookies["RateCode"].Value == dr["RateCode"].ToString())
					{
						li.Selected = true;
						startingValue = dr["RateCode"].ToString();
					}
				}				
				this.cRateCodeID.Items.Add(li);
			}
			
			dr.Close();
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{			
			// Changes are reported to the client-side updateRateCode function.
			this.cRateCodeID.Attributes.Add("onChange","updateRateCode(this)");						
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

	public class paramRateGroup : briberix.BRABEVIOComponents.BRABEVIOWebControl
	{
		
		protected System.Web.UI.HtmlControls.HtmlSelect cRateGroupID;

		/// <summary>
		/// The first RateGroup returned, replaced by the row matching the RateGroup cookie; null if
		/// the table is empty.
		/// </summary>
		public string startingValue;
		
		#region initialization
		public override void BRABEVIOLoad(BRABEVIOUser user, SqlConnection conn)
		{			
			StringBuilder sSQL = new StringBuilder();
			sSQL.Append("SELECT BRABEVIORateGroup.RateGroup, BRABEVIORateGroup.GroupTitleLong FROM BRABEVIORateGroup");			
			 			
			SqlCommand cmd = conn.CreateCommand();
			cmd.CommandText		= sSQL.ToString();
			

			SqlDataReader dr = cmd.ExecuteReader();
			bool bOneLeft = true;
			ListItem li = null;
			while(dr.Read())			
			{  				
				if(bOneLeft)
				{
					startingValue = dr["RateGroup"].ToString();
					bOneLeft = false;
				}				
				// Shows the long group title but posts the RateGroup key.
				li = new ListItem(dr["GroupTitleLong"].ToString(),dr["RateGroup"].ToString());
				// Same cookie rule as paramRateCode: a match selects the item and becomes the
				// starting value.
				if(Request.Cookies["RateGroup"] != null)
				{
					if(Request.Cookies["RateGroup"].Value == dr["RateGroup"].ToString())
					{
						li.Selected = true;
						startingValue =  dr["RateGroup"].ToString();
					}
				}				
				this.cRateGroupID.Items.Add(li);
			}
			
			dr.Close();
		}
		#endregion


		private void Page_Load(object sender, System.EventArgs e)
		{			
			this.cRateGroupID.Attributes.Add("onChange","updateRateGroup(this)");						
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

	/// <summary>
	///		Summary description for paramInvoiceLevel.
	/// </summary>
	public class paramInvoiceLevel : BRABEVIOWebControl
	{
		protected System.Web.UI.HtmlControls.HtmlSelect InvoiceLevel;
		/// <summary>
		/// aStart and acctLength hold the chosen level's start position and length as trimmed
		/// strings. Both stay empty if no levels are found for the user.
		/// </summary>
		public string aStart = "";
		public string acctLength = "";
		
		#region initialization
		/// <summary>
		/// Follows user to user group to the group's account structure, then offers one item per
		/// configured account level. user.ID must not be null, because ToString is called on it.
		/// </summary>
		public override void BRABEVIOLoad(BRABEVIOUser user, SqlConnection conn)
		{			
			ListItem list = null;			
			
			StringBuilder sSQL = new StringBuilder();
			sSQL.Append("SELECT BRABEVIOConfigAccountLevel.* ");
			sSQL.Append("FROM ");
			sSQL.Append("BRABEVIOUser U INNER JOIN ");
			sSQL.Append("BRABEVIOUserToUserGroup UG ON U.UserID = UG.UserID INNER JOIN ");
			sSQL.Append("BRABEVIOUserGroup ON UG.GroupID = BRABEVIOUserGroup.GroupID INNER JOIN ");
			sSQL.Append("BRABEVIOConfigAccountLevel ON BRABEVIOConfigAccountLevel.AccountStructureName = BRABEVIOUserGroup.AccountStructureName"); 
			sSQL.Append(" WHERE     (U.UserID = @UserID)");
			 			
			SqlCommand cmd = conn.CreateCommand();
			cmd.CommandText = sSQL.ToString();
			cmd.Parameters.Add(new SqlParameter("@UserID", user.ID.ToString()));
			
			SqlDataReader dr = cmd.ExecuteReader();
						
			int totalLength = 0;
			while(dr.Read())
			{				
				string length = dr["AccountLength"].ToString();

				// Each item's value packs the start position and the trimmed length, such as "1,4"
				// for a level starting at 1 with length 4. The item's text reads like "Client,
				// length 4".
				list = new ListItem(dr["AccountDescription"].ToString() + ", length " + length,dr["StartPosition"] + "," + length.Trim()) ;					
				// if we are not the first load, we must set to the cookie..
				if(Request.Cookies["AccountStart"] != null && Request.Cookies["AccountLength"] != null)
					if(Request.Cookies["AccountStart"].Value == dr["StartPosition"].ToString().Trim() && Request.Cookies["AccountLength"].Value == length.Trim())
					{
						// A row is selected only when both cookies match its trimmed StartPosition
						// and length.
						aStart = dr["StartPosition"].ToString().Trim();
						acctLength = length.Trim();
						list.Selected = true;
					}
				InvoiceLevel.Items.Add(list);
				totalLength += int.Parse(length);
				// if no account length has been chosen yet, default to
				// the first account length;
				if(acctLength == "")
				{										
					// The cookie check runs first, so this default takes the first row only when
					// that row did not match. A later row that matches still overrides it.
					acctLength = length.Trim();
					aStart = dr["StartPosition"].ToString().Trim();					
				}
			}			
			dr.Close();
			// A stored start position of 0 is reported as 1; all other values pass through
			// unchanged.
			if(aStart == "0") aStart = "1";
		}
		#endregion
		/// <summary>
		/// Writes the string straight into the response inside a blue span, or writes a red NULL
		/// STRING FOUND marker when the string is null.
		/// </summary>
		public void w(string s)
		{
			if(s == null)
				Response.Write("<span style='color:red'>NULL STRING FOUND</span>");
			else
				Response.Write("<span style='color:blue'>" + s + "</span>");
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Uses setAcctValues, the same client handler that paramYear hooks, for change events.
			this.InvoiceLevel.Attributes.Add("onChange","setAcctValues(this)");			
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
	/// <summary>
	///		Summary description for paramAccountCodeStart.
	/// </summary>
	public class paramAccountCodeStart : BRABEVIOWebControl
	{
		protected System.Web.UI.HtmlControls.HtmlSelect cboAccountCodeEnd;
		protected System.Web.UI.HtmlControls.HtmlSelect cboAccountCodeStart;
		private BRABEVIOUser User;
		
		#region initializatiion
		/// <summary>
		/// Fills the start and end dropdowns with the account codes visible to the user's group.
		/// The start list is headed by a lowest entry that posts an empty string, and the end list
		/// closes with a highest entry that posts "zzzz".
		/// </summary>
		public override void BRABEVIOLoad(BRABEVIOUser user, SqlConnection oconn){
			
			User = user;
			StringBuilder sSQL = new StringBuilder();
			sSQL.Append("SELECT DISTINCT BRABEVIOClient.AccountCode, BRABEVIOClient.AccountName ");
			sSQL.Append("FROM BRABEVIOUserGroupAccountCode INNER JOIN BRABEVIOClient ON ");
			// Matches every client whose account code begins with one of the group's codes, since
			// both sides are cut to the group code's length. Group code "12" matches clients "12",
			// "123" and "1299". DISTINCT removes clients reached through more than one group code.
			sSQL.Append("substring(BRABEVIOUserGroupAccountCode.AccountCode,1,len(BRABEVIOUserGroupAccountCode.AccountCode)) = substring(BRABEVIOClient.AccountCode,1,len(BRABEVIOUserGroupAccountCode.AccountCode)) ");
			sSQL.Append("WHERE BRABEVIOUserGroupAccountCode.GroupID = @GroupID ");
			sSQL.Append("ORDER BY BRABEVIOClient.AccountCode");

			SqlCommand cmd = oconn.CreateCommand();
			cmd.CommandText = sSQL.ToString();
			// groupID comes from BRABEVIOUser and stays "admin" when no session row was found.
			cmd.Parameters.Add(new SqlParameter("@GroupID", user.groupID.ToString()));
			ListItem li = null;
			ListItem li2 = null;
			SqlDataReader dr = cmd.ExecuteReader();
			this.cboAccountCodeStart.Items.Add(new ListItem("Lowest Possible Account",""));
			while(dr.Read())
			{
			
				// Codes longer than the user's accountLength (default "4") are left out of both
				// lists. GetString(0) reads AccountCode, the first selected column, and
				// accountLength must parse as an integer.
				if (dr.GetString(0).Trim().Length <= int.Parse(user.accountLength))
				{
					// The two lists get separate ListItem objects, so selecting an item in one
					// list does not select it in the other.
					li = new ListItem(dr["AccountCode"].ToString().Trim() + " " + dr["AccountName"],dr["AccountCode"].ToString().Trim());
					li2 = new ListItem(dr["AccountCode"].ToString().Trim() + " " + dr["AccountName"],dr["AccountCode"].ToString().Trim());
					// A cookie equal to the trimmed code selects the item and records it in
					// cAccountCodeStart or cAccountCodeEnd. Without a match, those fields stay
					// empty.
					if(Request.Cookies["AccountCodeStart"] != null)
					{	
						if(Request.Cookies["AccountCodeStart"].Value == dr["AccountCode"].ToString().Trim())
						{
							li.Selected = true;
							cAccountCodeStart = dr["AccountCode"].ToString().Trim();
						}
					}
					
					if(Request.Cookies["AccountCodeEnd"] != null)
					{
						if(Request.Cookies["AccountCodeEnd"].Value == dr["AccountCode"].ToString().Trim())
						{
							li2.Selected = true;
							cAccountCodeEnd = dr["AccountCode"].ToString().Trim();
						}
					}

					this.cboAccountCodeStart.Items.Add(li);
					this.cboAccountCodeEnd.Items.Add(li2);
				}
			}			
			dr.Close();								
			ListItem li3= new ListItem("Highest Account Code Possible","zzzz");
			// When no end cookie matched, the end defaults to the highest entry. The start list
			// gets no such default, and cAccountCodeStart stays empty.
			if(cAccountCodeEnd == "")
			{
				cAccountCodeEnd = "zzzz";
				li3.Selected = true;
			}				
			this.cboAccountCodeEnd.Items.Add(li3);			
		}
		#endregion
		
		#region custom functions
		/// <summary>
		/// Codes restored from the cookies by BRABEVIOLoad; cAccountCodeEnd becomes "zzzz" when
		/// nothing matched.
		/// </summary>
		public string cAccountCodeEnd ="";
		public string cAccountCodeStart = "";

		
		/// <summary>
		/// Walks the formatter's parameters and handles those named accountcodestart or
		/// accountcodeend, in any letter case. A parameter already holding the literal text
		/// compared below is mapped to "" or "zzzz". Any other value is replaced from the matching
		/// dropdown's posted value.
		/// </summary>
		public override void BRABEVIOSetValue(ExcelFormatter format){
			for(int i =0; i < format.Parameters.Count; i++)
			{
				SPParam param = (SPParam)format.Parameters[i];
				if(param.Name.ToLower() == "accountcodestart")
				{
					if(param.Value != "Lowest Possible Account")
					{
						// Only the text before the first space is kept, so a posted "1234 Name"
						// becomes "1234".
						param.Value = cboAccountCodeStart.Value.Split(" ".ToCharArray())[0];						
					}
					else
					{
						param.Value = "";
					}
				}												
				if(param.Name.ToLower() == "accountcodeend")
				{
					if(param.Value != "Highest Possible Account")
					{
						param.Value = cboAccountCodeEnd.Value.Split(" ".ToCharArray())[0];						
					}
					else
					{
						param.Value = "zzzz";
					}
				}												
			}
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{		
			// AccountCodeStartFn and AccountEnd are the client-side change handlers for the two
			// lists.
			this.cboAccountCodeStart.Attributes.Add("onChange","AccountCodeStartFn(this)");			
			this.cboAccountCodeEnd.Attributes.Add("onChange","AccountEnd(this)");			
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

	/// <summary>
	///		Summary description for paramTopN.
	/// </summary>
	public class paramTopN : System.Web.UI.UserControl
	{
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}

	#endregion BRABEVIO Local WebControls

	#region BRABEVIO Windows

	/// <summary>
	/// Summary description for cal.
	/// </summary>
	public class cal : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Calendar Calendar1;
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
		private void InitializeComponent()
		{    
			this.Calendar1.SelectionChanged += new System.EventHandler(this.Calendar1_SelectionChanged);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		/// <summary>
		/// When a date is picked, writes a script that copies the short date into the opener's
		/// Form1 field named by the formName query value, then closes the popup. formName is
		/// escaped for the JavaScript string, and a missing formName raises NullReferenceException.
		/// </summary>
		private void Calendar1_SelectionChanged(object sender, System.EventArgs e)
		{
			string w;
			w = "<Script language='javascript'>window.opener.Form1['" + HttpUtility.JavaScriptStringEncode(Request.QueryString.Get("formName").ToString()) + "'].value = '" + Calendar1.SelectedDate.ToShortDateString() + "';window.close();</script>";
			Response.Write(w);			
		}
	}

	#endregion

	
	/// <summary>
	/// Turns the "vals" query value into draggable HTML field spans plus a script array of field
	/// IDs.
	/// </summary>
	public class CrossTabWizard : System.Web.UI.Page
	{
		public string SpanOutput = "";
		public string jsArray = "";
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Split treats "^^" as the single character '^', so every record separator also yields
			// an empty entry. For "a$$A^^b$$B^^" the parts are "a$$A", "", "b$$B", "", "", and the
			// loop skips only the last one. A missing vals value raises NullReferenceException.
			string[] postread = Request.QueryString.Get("vals").Split("^^".ToCharArray());
			for(int i = 0; i < (postread.Length -1); i++)
			{
				// '$' alone is likewise the separator, so "a$$A" becomes "a", "" and "A". A
				// well-formed record has exactly three parts; empty entries, and records whose ID
				// or text contains '$', fail the check and are skipped.
				string[] thisField = postread[i].Split("$$".ToCharArray());
				if(thisField.Length == 3)
				{
					// sCount counts only accepted fields, so arrFields gets consecutive indices 0,
					// 1, 2 despite the empty entries between records.
					jsArray += "arrFields[" + sCount + "]='" + HttpUtility.JavaScriptStringEncode(thisField[0]) + "';\n";					
					sCount++;
					// The field ID is HTML-encoded for both name and id, and the display text for
					// the span body. The other attributes are fixed initial values for client
					// script such as showCriWizard.
					SpanOutput += "<span name='" + HttpUtility.HtmlEncode(thisField[0]) + "' id='" + HttpUtility.HtmlEncode(thisField[0]) + "' class='ssField' draggable='true' ondblclick='showCriWizard(this)' ATOMICSELECTION=true UNSELECTABLE=true criValue=' ' criEq='=' startLoc=' ' ctLoc='0' title='Click and drag to the proper location on the spreadsheet, or double click to add an equality'>" + HttpUtility.HtmlEncode(thisField[2]) + "</span><br>";
				}
			}
		}
		/// <summary>
		/// A field initializer, so sCount is 0 before Page_Load runs, even though it is declared
		/// after it.
		/// </summary>
		int sCount = 0;
		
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

	/// <summary>
	///		Summary description for BRABEVIOCrossTabWizard.
	/// </summary>
	public class BRABEVIOCrossTabWizard : System.Web.UI.UserControl
	{
		public string SpanOutput = "";		
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		public void AddField(string fieldID, string fieldDisplay)
		{
			// Appends one record in the "id$$display^^" form that CrossTabWizard parses. Neither
			// part should contain '$' or '^', since those are the separators.
			this.SpanOutput += (fieldID  + "$$" + fieldDisplay +  "^^");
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

	/// <summary>
	/// Summary description for BRABEVIOTreeItem.
	/// </summary>
	public class BRABEVIOTreeItem 
	{
		
		/// <summary>
		/// Always non-null, because every constructor calls intilaize.
		/// </summary>
		public ArrayList subItems;
		

		public string Link;
		public string Title;
		/// <summary>
		/// 1 for top-level nodes. Each AddSubNode child gets its parent's level plus one, and only
		/// level 1 renders as an expandable block.
		/// </summary>
		public int Level;

		/// <summary>
		/// initiate the object
		/// </summary>
		private void intilaize()
		{
			this.subItems = new ArrayList();
		}
		/// <summary>
		/// constructor with title and link
		/// </summary>
		/// <param name="title"></param>
		/// <param name="link"></param>
		public BRABEVIOTreeItem(string title,string link)
		{
			this.Link = link;
			this.Title = title;
			intilaize();
		}
		/// <summary>
		/// basic constructor
		/// </summary>
		public BRABEVIOTreeItem()
		{			
			intilaize();
		}
		/// <summary>
		/// basic constructor with level
		/// </summary>
		/// <param name="level"></param>
		public BRABEVIOTreeItem(int level)
		{			
			this.Level = level;
			intilaize();
		}
		/// <summary>
		/// constructor with title, link, and level
		/// </summary>
		/// <param name="title"></param>
		/// <param name="link"></param>
		/// <param name="level"></param>
		public BRABEVIOTreeItem(string title,string link,int level)
		{	
			this.Link = link;
			this.Title = title;
			this.Level = level;
			intilaize();
		}
		/// <summary>
		/// add a subnode from other nodes
		/// </summary>
		/// <param name="title"></param>
		public BRABEVIOTreeItem AddSubNode(string title)
		{
			// Returns the new child so that callers can add further children to it.
			BRABEVIOTreeItem sub = new BRABEVIOTreeItem(title,"",this.Level + 1);
			this.subItems.Add(sub);
			return sub;
		}
		/// <summary>
		/// add a subnode to other nodes
		/// </summary>
		/// <param name="title"></param>
		/// <param name="link"></param>
		public BRABEVIOTreeItem AddSubNode(string title,string link)
		{
			BRABEVIOTreeItem sub = new BRABEVIOTreeItem(title,link,this.Level + 1);
			this.subItems.Add(sub);
			return sub;
			
		}
		/// <summary>
		/// gets the html for the link specified
		/// </summary>
		/// <param name="endLink"></param>
		private string GetLink(bool endLink)
		{			
			// An empty or null Link produces no anchor, so the title renders as plain text.
			// Otherwise endLink chooses between the opening and closing tag.
			if(this.Link == "" || this.Link == null)
				return "";
			else if(endLink == false)
				return "<a href='" + Link + "' >";
			else
				return "</a>";			
		}

		/// <summary>
		/// writes this node and it's children in the format needed for display
		/// </summary>
		/// <param name="count"></param>
		public string WriteNode(int count)
		{
			// count is the top-level index passed in by BRABEVIOTreeView. It names the clickable
			// span, its image and the hidden child container; for count 2 these are "m2", "im2"
			// and "m2a". It must therefore be unique per top-level node.
			string output = "";
			if(this.Level == 1)
			{				

				output = "<table width=350><tr><td width=100 valign=top><img src='http://localhost/images/plus.gif' onclick='ExpandTree(m" + count +")' id='im" + count + "'></td><td align=left width=250><span id ='m" + count + "' onclick='ExpandTree(this)' style='cursor:hand'>" + GetLink(false) + "<b>" + this.Title + "</b>" + GetLink(true) + "<br></span></td></tr></table>";
				output +=  "<span id ='m" + count + "a' style='visibility:hidden; position:absolute'>";
				// Children render inside the hidden span with the same count. Being level 2, each
				// writes only its own link and title line, and its subItems are not written.
				for(int i=0; i < subItems.Count; i++) 
				{
					BRABEVIOTreeItem c = (BRABEVIOTreeItem)subItems[i];
					output += c.WriteNode(count) ;									
				}											
				output += "</span>";
			}
			else
			{
				// Any node not at level 1 renders as a single line, including one built with the
				// parameterless constructor, which leaves Level at 0.
				output = GetLink(false) + this.Title + GetLink(true) + "<br>";			
			}
			return output;
		}
	}
	/// <summary>
	/// Summary description for BRABEVIOTreeView.
	/// </summary>
	public class BRABEVIOTreeView : System.Web.UI.UserControl
	{
		
		/// <summary>
		/// Top-level nodes in display order. Each AddTreeNode overload creates one at level 1 and
		/// returns it so children can be added.
		/// </summary>
		public ArrayList Nodes;		
		public string contents = "";
		public string FormName = "";

		private void Page_Load(object sender, System.EventArgs e)
		{
			
		}

		
		public BRABEVIOTreeView()
		{
			this.Nodes = new ArrayList();			
		}
		public BRABEVIOTreeItem AddTreeNode(string title,string link)
		{
			BRABEVIOTreeItem tNode = new BRABEVIOTreeItem(title,link,1);
			this.Nodes.Add(tNode);
			return tNode;
		}
		public BRABEVIOTreeItem AddTreeNode(string title)
		{
			BRABEVIOTreeItem tNode = new BRABEVIOTreeItem(title,"",1);
			this.Nodes.Add(tNode);
			return tNode;
		}
		public BRABEVIOTreeItem AddTreeNode()
		{
			BRABEVIOTreeItem tNode = new BRABEVIOTreeItem(1);
			this.Nodes.Add(tNode);
			return tNode;
		}
		/// <summary>
		/// After the base rendering, builds every node's HTML with its index as the count. It
		/// writes that through Response.Write, followed by a script call that expands node m0.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{			
			base.Render(writer);
			for(int i=0; i < Nodes.Count; i++) 
			{
				BRABEVIOTreeItem node = (BRABEVIOTreeItem)Nodes[i];
				// contents accumulates on the instance and holds the whole tree's HTML once the
				// loop ends.
				contents += node.WriteNode(i) ;									
			}			
			string scrpt = "<SCRIPT LANGUAGE='JavaScript'>";
			scrpt += "ExpandTree(m0);";
			scrpt += "</SCRIPT>";
			Response.Write(contents + scrpt);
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
