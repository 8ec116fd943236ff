/*
 * Drives the running site over HTTP through Browser: it logs in with a session query value,
 * submits the graph and cross-tab forms, and follows the drill links the pages return. The bars of
 * a chart are read from its CIMSBAR image map, keyed by each area's alt text with the HTML-decoded
 * link as the value. Each drill result is parsed the same way, so one test walks from the first
 * chart down through account levels, rates and dates. The calendar test posts back a day and
 * checks the script written for the opener window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>Graphs, chart image, graph and cross-tab drills, calendar, over HTTP.</summary>
	[Collection("site")]
	public class GraphSiteTests
	{
		private readonly string _url;

		/// <summary>
		/// The "site" collection gives every test class in it one shared SiteFixture, so the tests
		/// share one running site and its URL.
		/// </summary>
		public GraphSiteTests(SiteFixture site)
		{
			_url = site.Url;
		}

		/// <summary>
		/// The first quarter of 2024 at account level 1 with length 4, which yields four-character
		/// codes such as EAST and WEST. The empty start code and the "zzzz" end code, together with
		/// an empty rate code, apply no account or rate limit within that range.
		/// </summary>
		private static readonly Dictionary<string, string> CostParameters = new Dictionary<string, string>
		{
			{ "DateStart", "1/1/2024" }, { "DateEnd", "3/31/2024" }, { "Range", "2" },
			{ "AccountStart", "1" }, { "AccountLength", "4" }, { "AccountCodeStart", "" }, { "AccountCodeEnd", "zzzz" },
			{ "RateCode", "" },
		};

		/// <summary>
		/// Copies the form so the shared CostParameters dictionary is never changed. The extra
		/// strings are name/value pairs, and a later pair overrides an earlier value; for example,
		/// ("DateStart", "1/1/2030") replaces "1/1/2024".
		/// </summary>
		private static Dictionary<string, string> With(Dictionary<string, string> form, params string[] more)
		{
			Dictionary<string, string> all = new Dictionary<string, string>(form);
			for (int i = 0; i < more.Length; i += 2)
				all[more[i]] = more[i + 1];
			return all;
		}

		private Browser LoggedIn(bool graph)
		{
			Browser b = new Browser();
			// The session value in the query logs the browser in. graph=1 is added only for the
			// graph pages.
			b.Get(_url + "Default.aspx?s=S-ADMIN-1" + (graph ? "&graph=1" : ""));
			return b;
		}

		/// <summary>Area titles and links of the chart's CIMSBAR map.</summary>
		private static Dictionary<string, string> Bars(string page)
		{
			Assert.True(page.Contains("<map name='CIMSBAR'>"), page);
			Dictionary<string, string> bars = new Dictionary<string, string>();
			// Areas are keyed by alt text, so a repeated alt keeps only its last link. The tests
			// compare key order with bar order, which holds because the dictionary only ever has
			// keys added.
			foreach (Match m in Regex.Matches(page, "<area alt='([^']*)' title='[^']*' shape='rect' href='([^']*)'"))
				bars[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
			return bars;
		}

		private static string ImageOf(string page)
		{
			// The img value may contain only lowercase hex digits and dashes, as a GUID does.
			Match img = Regex.Match(page, "<img src='(BRABEVIOImage.aspx\\?img=[0-9a-f-]+)' usemap='#CIMSBAR'");
			Assert.True(img.Success, page);
			return img.Groups[1].Value;
		}

		[Fact]
		public void GraphReportDrawsABarChartWithDrillLinks()
		{
			// A browser without a login gets only a script that sends the parent window to the
			// login page, and no report list.
			string lost = new Browser().Get(_url + "graph.aspx");
			Assert.Contains("window.parent.location='/secure/loginSecure.asp'", lost);
			Assert.DoesNotContain("CostGraph", lost);

			Browser b = LoggedIn(true);
			string list = b.Get(_url + "graph.aspx");
			Assert.Contains("<option value=\"CostGraph\">Cost by Account Code</option>", list);

			string options = b.Submit(_url + "graph.aspx", list, new Dictionary<string, string> { { "Select1", "CostGraph" }, { "Submit1", "Show Graph" } });
			Assert.True(options.Contains("name=\"ctl00$FIELD_AccountCode\""), options);
			Assert.Contains("<option value=\"1,4\">Division, length 4</option>", options);

			string chart = b.Submit(_url + "graph.aspx", options, With(CostParameters, "Submit1", "Show Graph"));
			// FinalUrl is the address after redirects, so this shows the chart POST ended on the
			// showSaved page.
			Assert.Contains("action=showSaved", b.FinalUrl.Query);
			Dictionary<string, string> bars = Bars(chart);
			Assert.Equal(new string[] { "EAST", "WEST" }, new List<string>(bars.Keys).ToArray());
			Assert.Contains("DrillDown.aspx?action=showDrillDown&id=", bars["EAST"]);
			Assert.EndsWith("&key=EAST&graph=true&drillCol=AccountCode&uid=admin&glevel=1", bars["EAST"]);

			// The chart image is served once as a JPEG, then it is gone.
			string image = _url + ImageOf(chart);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(image);
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (MemoryStream jpeg = new MemoryStream())
			{
				Assert.Equal("image/jpeg", response.ContentType);
				response.GetResponseStream().CopyTo(jpeg);
				Assert.Equal(0xFF, jpeg.ToArray()[0]);
				Assert.Equal(0xD8, jpeg.ToArray()[1]);
			}
			// The image value names a .jpg file under the repository's site folder. That file is
			// already gone once the image has been served.
			Assert.False(File.Exists(Path.Combine(ProgramRun.RepoRoot, "001_briberix", image.Substring(image.IndexOf("img=") + 4) + ".jpg")));
			b.Get(image);
			Assert.NotEqual(200, b.StatusCode);
			// An img value that holds path segments gets 404 instead of a file.
			b.Get(_url + "BRABEVIOImage.aspx?img=" + Uri.EscapeDataString("/../../etc/hostname"));
			Assert.Equal(404, b.StatusCode);

			// A bar drills to the next account level, then (no level left) to the account's rates.
			Dictionary<string, string> first = bars;
			bars = Bars(b.Get(bars["EAST"]));
			Assert.Equal(new string[] { "EAST01", "EAST02" }, new List<string>(bars.Keys).ToArray());
			string next = b.Get(bars["EAST01"]);
			bars = Bars(next);
			Assert.Equal(new string[] { "DISKSIZE", "WPRTPRPC", "EVTUPSBT" }, new List<string>(bars.Keys).ToArray());
			Assert.Contains("&glevel=2", bars["WPRTPRPC"]);
			Assert.Contains("usemap='#CIMSBAR'", next);

			// Past the account levels a rate's bar drills to that account's dates of the rate.
			string dates = b.Get(bars["DISKSIZE"]);
			// Captures each bar's alt text and the second rect coordinate, which is its top edge.
			// Image y grows downward, so with a shared baseline a smaller top means a taller bar,
			// that is, a larger value.
			MatchCollection areas = Regex.Matches(dates, "<area alt='([^']*)' [^>]*coords='[^,]*,(\\d+),");
			Assert.True(areas.Count == 3, dates);
			Assert.Equal(2024, DateTime.Parse(areas[2].Groups[1].Value).Year);
			Assert.True(int.Parse(areas[2].Groups[2].Value) < int.Parse(areas[1].Groups[2].Value), dates);

			// Another bar of the first chart still drills from that chart's report.
			Assert.Equal(new string[] { "WEST01", "WEST02" }, new List<string>(Bars(b.Get(first["WEST"])).Keys).ToArray());

			// A range without rows draws no bars; a date that is no date shows the message alone.
			string empty = b.Submit(_url + "graph.aspx", options, With(CostParameters, "DateStart", "1/1/2030", "DateEnd", "1/2/2030", "Submit1", "Show Graph"));
			// The page must still contain the image map and no "Exception" text when there are no
			// rows.
			Assert.True(empty.Contains("usemap='#CIMSBAR'") && !empty.Contains("Exception"), empty);
			string typo = b.Submit(_url + "graph.aspx", options, With(CostParameters, "DateStart", "13/45/2024", "Submit1", "Show Graph"));
			Assert.Contains("Conversion failed", typo);
			// The error text is shown without stack frames from the site's own code.
			Assert.DoesNotContain("at briberix.", typo);
		}

		[Fact]
		public void CrossTabShowsTheWizardThenCellsThatDrillToTheirRows()
		{
			Browser b = LoggedIn(false);
			string formUrl = _url + "excel1.aspx?defFile=CostCrossTab&fname=Cost_Reports";
			string form = b.Get(formUrl);
			Assert.Contains("Please use the crosstab wizard below", form);
			Assert.Contains("<select name=\"xaxis1\">", form);
			Assert.Contains("CrossTabWizard.aspx?vals=", form);
			Assert.Contains("id='RateCode' class='ssField' draggable='true' ondblclick='showCriWizard(this)'", b.Get(_url + "CrossTabWizard.aspx?vals=" + Uri.EscapeDataString("RateCode$$Rate Code^^Cost$$Cost^^")));

			// AccountLength 6 gives codes such as EAST01. The rows are accounts, the columns are
			// rate codes, and each cell is the sum of Cost.
			string table = b.Submit(formUrl, form, With(CostParameters, "AccountLength", "6", "yaxis1", "AccountCode", "xaxis1", "RateCode", "xaxis2", "Cost",
				"crTabFunction", "Sum", "criString", "", "contentCriString", "", "Submit1", "Run Report"));
			// Replaces tags with spaces and then collapses whitespace, so each table row reads as
			// one line of space-separated cells.
			string text = Regex.Replace(Regex.Replace(table, "<[^>]+>", " "), "\\s+", " ");
			Assert.Contains("DISKSIZE EVTUPSBT WPRTPRPC", text);
			// The cells follow the header order DISKSIZE, EVTUPSBT, WPRTPRPC. EAST02 has only two
			// values because an empty cell leaves no text.
			Assert.Contains("EAST01 144 3.6 102", text);
			Assert.Contains("EAST02 96 36", text);
			Assert.Contains("WEST02 276 1.8 22.5", text);

			Match cell = Regex.Match(table, "<a href='([^']*&action=ctdrilldown&cond=[^']*)'>102</a>");
			Assert.True(cell.Success, table);
			// Spans are removed together with their content before the other tags are stripped, so
			// only the row data remains.
			string rows = Regex.Replace(Regex.Replace(b.Get(cell.Groups[1].Value), "<span[^>]*>.*?</span>|<[^>]+>", " "), "\\s+", " ");
			// The failure message shows the page from about 100 characters before "Exception".
			// When that word is absent, IndexOf gives -1 and Math.Max clamps the start to 0.
			Assert.True(rows.Contains("EAST01 WPRTPRPC 2024-03-15 00:00:00 1,020.00 51.00"), rows.Substring(Math.Max(0, rows.IndexOf("Exception") - 100)));
			Assert.Equal(3, Regex.Matches(rows, "EAST01 WPRTPRPC").Count);

			// A row criterion: the cells sum the rows that meet it, and drill to those rows.
			table = b.Submit(formUrl, form, With(CostParameters, "AccountLength", "6", "yaxis1", "AccountCode", "xaxis1", "RateCode", "xaxis2", "Cost",
				"crTabFunction", "Sum", "criString", "Cost$$>$$20", "contentCriString", "", "Submit1", "Run Report"));
			// With the criterion the EAST01 WPRTPRPC cell drops from 102 to 85. Only two of its
			// three rows remain, so the dropped row's cost is 102 - 85 = 17, which is not above
			// 20.
			cell = Regex.Match(table, "<a href='([^']*&action=ctdrilldown&cond=[^']*)'>85</a>");
			Assert.True(cell.Success, table);
			rows = Regex.Replace(Regex.Replace(b.Get(cell.Groups[1].Value), "<span[^>]*>.*?</span>|<[^>]+>", " "), "\\s+", " ");
			Assert.Equal(2, Regex.Matches(rows, "EAST01 WPRTPRPC").Count);
		}

		[Fact]
		public void CalendarWritesThePickedDayIntoTheOpenersField()
		{
			Browser b = new Browser();
			string page = b.Get(_url + "cal.aspx?formName=DateStart");
			// Finds the postback argument of the link whose text is 15, that is, day 15 of the
			// month shown.
			Match day = Regex.Match(page, "__doPostBack\\('Calendar1','(\\d+)'\\)\"[^>]*>15<");
			Assert.True(day.Success, page);
			string answer = b.Submit(_url + "cal.aspx?formName=DateStart", page, new Dictionary<string, string> { { "__EVENTTARGET", "Calendar1" }, { "__EVENTARGUMENT", day.Groups[1].Value } });
			// The argument is a count of days since 2000-01-01; for example, 8840 gives
			// 2024-03-15, written below as 3/15/2024.
			DateTime picked = new DateTime(2000, 1, 1).AddDays(int.Parse(day.Groups[1].Value));
			Assert.True(answer.Contains("window.opener.Form1['DateStart'].value = '" + picked.ToString("M/d/yyyy") + "';window.close();"), answer);
		}
	}
}
