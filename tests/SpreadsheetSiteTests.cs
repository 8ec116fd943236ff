/*
 * Drives the spreadsheet report pages over HTTP against the shared site. Logging in is a Get of
 * Default.aspx with a session id in s, which sets the cookies that later requests carry. A report
 * run fetches the definition form and posts it back with the page's hidden fields and the chosen
 * options. The grid HTML that comes back is flattened into text rows for comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>Spreadsheets and their grid drill, over HTTP as a user's browser does them.</summary>
	[Collection("site")]
	public class SpreadsheetSiteTests
	{
		private readonly string _url;

		public SpreadsheetSiteTests(SiteFixture site)
		{
			_url = site.Url;
		}

		/// <summary>
		/// The session id picks the user, and the returned Browser keeps that session's cookies.
		/// </summary>
		private Browser LoggedIn(string session)
		{
			Browser b = new Browser();
			b.Get(_url + "Default.aspx?s=" + session);
			return b;
		}

		/// <summary>
		/// Base fields for a run over January to March 2024. The extra arguments are name, value
		/// pairs that add or replace fields, so their count must be even.
		/// </summary>
		private static Dictionary<string, string> CostByAccountForm(params string[] more)
		{
			Dictionary<string, string> form = new Dictionary<string, string>
			{
				{ "DateStart", "1/1/2024" }, { "DateEnd", "3/31/2024" }, { "Range", "2" },
				{ "AccountStart", "1" }, { "AccountLength", "6" }, { "AccountCodeStart", "" }, { "AccountCodeEnd", "zzzz" },
				{ "RateCode", "WPRTPRPC" }, { "Submit1", "Run Report" },
			};
			for (int i = 0; i < more.Length; i += 2)
				form[more[i]] = more[i + 1];
			return form;
		}

		private string RunCostByAccount(Browser b, params string[] more)
		{
			string formUrl = _url + "excel1.aspx?defFile=CostByAccount&fname=Cost_Reports";
			// The form page is fetched first so its hidden fields go into the post.
			return b.Submit(formUrl, b.Get(formUrl), CostByAccountForm(more));
		}

		private static string[] Rows(string grid)
		{
			List<string> rows = new List<string>();
			// Each row's span elements are dropped with their text, other tags become spaces, and
			// whitespace is collapsed. "<td>EAST01</td><td>East Sales</td>" becomes "EAST01 East
			// Sales".
			foreach (Match m in Regex.Matches(grid, "<tr>(.*?)</tr>", RegexOptions.Singleline))
				rows.Add(Regex.Replace(Regex.Replace(m.Groups[1].Value, "<span[^>]*>.*?</span>|<[^>]+>", " "), "\\s+", " ").Trim());
			return rows.ToArray();
		}

		[Fact]
		public void DefaultKeepsTheSessionAndShowsTheDefinitionTree()
		{
			Browser b = new Browser();
			string page = b.Get(_url + "Default.aspx?s=S-ADMIN-1");
			Assert.EndsWith("/excel1.aspx", b.FinalUrl.AbsolutePath);
			Assert.Contains("<b>Cost Reports</b>", page);
			Assert.Contains("<b>Usage</b>", page);
			Assert.Contains("<a href='?defFile=CostByAccount&fname=Cost_Reports' >Cost by Account</a>", page);
			Assert.Contains("<a href='?defFile=UsageList&fname=Usage' >Usage List</a>", page);

			// graph=1 is expected to redirect to /graph.aspx, which is read from Location without
			// following it.
			b.Get(_url + "Default.aspx?s=S-ADMIN-1&graph=1", false);
			Assert.Equal("/graph.aspx", b.Location);

			// An unknown session gets a script that sends the parent window to the login page.
			page = LoggedIn("no-such-session").Get(_url + "excel1.aspx");
			Assert.Contains("window.parent.location='/secure/loginSecure.asp'", page);
		}

		[Fact]
		public void DefinitionShowsFieldChoicesAndParametersFromTheDatabase()
		{
			string page = LoggedIn("S-JSMITH-1").Get(_url + "excel1.aspx?defFile=CostByAccount&fname=Cost_Reports");
			Assert.Contains("<title>Cost by Account</title>", page);
			Assert.Contains("<select name=\"ctl00$FIELD_AccountCode\"", page);
			Assert.Contains("<option value=\"Sort Desending\">Sort Desending</option>", page);
			Assert.Contains("<select name=\"ctl05$FIELD_Cost\" id=\"ctl05_FIELD_Cost\" onChange=\"showCost(this);\">", page);
			Assert.Contains("name=\"Cost_op\"", page);
			Assert.Contains("<option value=\"1,4\">Division, length 4</option>", page);
			Assert.Contains("<option value=\"WPRTPRPC\">WPRTPRPC Pages printed</option>", page);
			// jsmith's group holds the EAST accounts only.
			Assert.Contains("<option value=\"EAST\">EAST East Division</option>", page);
			Assert.DoesNotContain("WEST", page);
			Assert.DoesNotContain("Exception", page);
		}

		[Fact]
		public void GroupByReportShowsGroupsRunTotalAndDrillsToAGroupsRows()
		{
			Browser b = LoggedIn("S-ADMIN-1");
			// "Sort Desending" is spelled as the page's option value.
			string grid = RunCostByAccount(b, "ctl05$FIELD_Cost", "Sort Desending");
			Assert.Contains("action=showSaved", b.FinalUrl.Query);
			string[] rows = Rows(grid);
			// A header, the Run Total and four account groups. In this data the cost is units ×
			// 0.05, so 6,870 units give 343.50.
			Assert.Equal(6, rows.Length);
			Assert.StartsWith("Account Code Account Name Units Cost", rows[0]);
			Assert.StartsWith("Run Total 0.00 6,870 343.50", rows[1]);
			Assert.StartsWith("WEST01 West Sales 3,660 183.00", rows[2]);
			Assert.StartsWith("WEST02 West Engineering 450 22.50", rows[5]);

			// The drill link for group EAST01. Its rows come newest first, and 340 + 680 + 1,020
			// make the 2,040 units EAST01 shows as a group.
			Match link = Regex.Match(grid, "href='([^']*DrillDown.aspx\\?action=showDrillDown[^']*key=EAST01)'");
			Assert.True(link.Success);
			rows = Rows(b.Get(link.Groups[1].Value));
			Assert.Equal(new string[]
			{
				"Account Code Account Name Rate Code Date Units Cost",
				"EAST01 East Sales WPRTPRPC 2024-03-15 00:00:00 1,020 51.00",
				"EAST01 East Sales WPRTPRPC 2024-02-15 00:00:00 680 34.00",
				"EAST01 East Sales WPRTPRPC 2024-01-15 00:00:00 340 17.00",
			}, rows);
		}

		[Fact]
		public void ConditionHideAndExcelOutput()
		{
			Browser b = LoggedIn("S-ADMIN-1");
			// The condition Cost > 40 keeps EAST01 (102.00) and WEST01 (183.00) and drops groups
			// such as WEST02 (22.50). Hide removes the Account Name column, and the Run Total
			// still covers all rows at 343.50.
			string[] rows = Rows(RunCostByAccount(b, "ctl05$FIELD_Cost", "Condition", "Cost_op", ">", "Cost_val", "40", "ctl01$FIELD_AccountName", "Hide"));
			Assert.Equal(new string[] { "Account Code Units Cost", "EAST01 2,040 102.00", "Run Total 6,870 343.50", "WEST01 3,660 183.00" },
				Array.ConvertAll(rows, r => r.Replace(" drAccountCode", "").Replace(" System.Data.RelatedView", "")));

			// The same saved run's URL with oinexcel=1 is expected to come back as an Excel
			// download.
			b.Get(b.FinalUrl + "&oinexcel=1");
			Assert.StartsWith("application/ms-excel", b.ContentType);
		}

		[Fact]
		public void ViewReportRunsItsSelect()
		{
			Browser b = LoggedIn("S-ADMIN-1");
			string formUrl = _url + "excel1.aspx?defFile=UsageList&fname=Usage";
			string[] rows = Rows(b.Submit(formUrl, b.Get(formUrl), new Dictionary<string, string> { { "ctl02$FIELD_RateCode", "Sort Desending" }, { "Submit1", "Run Report" } }));
			// The header plus 33 usage rows, sorted on rate code.
			Assert.Equal(34, rows.Length);
			Assert.Equal("Account Code Account Name Rate Code Date Units Cost", rows[0]);
			Assert.Equal("EAST01 East Sales WPRTPRPC 2024-01-15 00:00:00 340 17.00", rows[1]);
		}

		[Fact]
		public void MissingDefinitionsFolderShowsTheWarning()
		{
			string folder = Path.Combine(ProgramRun.RepoRoot, "001_briberix", "spreadsheets");
			// Moves the definitions folder aside so the page cannot find it. The finally block
			// puts it back even when the assertion fails, since the other site tests read it.
			Directory.Move(folder, folder + ".away");
			try
			{
				Assert.Contains("Is not a valid path", LoggedIn("S-ADMIN-1").Get(_url + "excel1.aspx"));
			}
			finally
			{
				Directory.Move(folder + ".away", folder);
			}
		}
	}
}
