using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using briberix;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>
	/// The site's data path: BRABEVIOWebCommon connects through the COM class (CWebDSN) to the SQL
	/// Server stand-in; reports run through ExcelDataReader.
	/// </summary>
	[Collection("sqlserver")]
	public class DataPathTests
	{
		private const string Definition =
			"<SpreadSheet name='Cost by account'><Description>Cost by account code</Description>" +
			"<SQL type='storedprocedure' name='{0}'/><Fields><Field name='AccountCode' sort='1'>Account</Field>" +
			"<Field name='RateCode'>Rate</Field><Field name='Cost' sum='1'>Cost</Field></Fields><Params>" +
			"<Param name='DateStart' type='custom'/><Param name='DateEnd' type='custom'/><Param name='AccountStart' type='custom'/>" +
			"<Param name='AccountLength' type='custom'/><Param name='AccountCodeStart' type='custom'/><Param name='AccountCodeEnd' type='custom'/>" +
			"<Param name='RateCode' type='custom'/><Param name='UserID' type='system'/><Param name='InvoiceLevel' type='custom' SQLIgnore='1'/>" +
			"</Params></SpreadSheet>";

		private static ExcelFormatter Report(string procedure)
		{
			string file = Path.Combine(ProgramRun.NewFolder("def"), "report.xml");
			File.WriteAllText(file, string.Format(Definition, procedure));
			ExcelFormatter excel = new ExcelFormatter(file);
			excel.SetParameterValue("DateStart", "1/1/2024");
			excel.SetParameterValue("DateEnd", "2/29/2024");
			excel.SetParameterValue("AccountStart", "1");
			excel.SetParameterValue("AccountLength", "6");
			excel.SetParameterValue("AccountCodeStart", "");
			excel.SetParameterValue("AccountCodeEnd", "zzzz");
			excel.SetParameterValue("RateCode", "WPRTPRPC");
			return excel;
		}

		[Fact]
		public void StartLoadsTheSessionsUser()
		{
			BRABEVIOWebCommon web = new BRABEVIOWebCommon();
			Assert.Equal(1, web.Start("S-JSMITH-1"));
			Assert.Equal("jsmith", web.User.ID);
			Assert.Equal("EASTONLY", web.User.groupID);
			web.Disconnect();
			Assert.Equal(15, new BRABEVIOWebCommon().Start("no-such-session"));
		}

		[Fact]
		public void StoredProcedureReportReturnsTheProceduresRows()
		{
			BRABEVIOWebCommon web = new BRABEVIOWebCommon();
			web.Start("S-JSMITH-1");
			ExcelFormatter excel = Report("BRABEVIOSp_CostByAccount");
			excel.SetParameterValue("UserID", web.User.ID);
			DataView rows = (DataView)new ExcelDataReader(excel, web.OCONN).bindingObject;

			// jsmith sees the EAST accounts only: two departments, January and February.
			Assert.Equal(4, rows.Count);
			Assert.Equal("EAST01", rows[0]["AccountCode"]);
			Assert.Equal(new string[] { "AccountCode", "RateCode", "Cost" }, new string[] { rows.Table.Columns[0].ColumnName, rows.Table.Columns[1].ColumnName, rows.Table.Columns[2].ColumnName });
			Assert.Equal(17.0 + 6 + 34 + 12, Convert.ToDouble(rows.Table.Compute("Sum(Cost)", "")), 6);

			SqlException error = Assert.Throws<SqlException>(() => new ExcelDataReader(Report("BRABEVIOSp_Missing"), web.OCONN));
			Assert.Contains("Could not find stored procedure 'BRABEVIOSp_Missing'.", error.Message);
			web.Disconnect();
		}
	}
}
