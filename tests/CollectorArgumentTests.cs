using System;
using System.IO;
using BRABEVIO.Common.Collectors;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>Collector arguments from the command line and from XML, usage text.</summary>
	public class CollectorArgumentTests
	{
		/// <summary>
		/// An empty subclass gives a plain CollectorBase instance with nothing overridden, so every
		/// test here exercises the base class's parsing and usage code alone.
		/// </summary>
		private class TestCollector : CollectorBase
		{
		}

		[Fact]
		public void CommandLineGivesOneParameterSetAndCreatesTheFeedFolder()
		{
			// The command line upper-cases the output folder, so it is a relative upper-case name.
			string folder = @".\OUT" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
			// Substring(2) drops the leading ".\" so the folder is created relative to the working
			// directory. The parser is then expected to add a subfolder named for the feed inside
			// it (checked below).
			Directory.CreateDirectory(folder.Substring(2));
			// Arguments in order: log date, retention flag, feed, output folder, then any number
			// of extras. "self" as the feed becomes the machine name, as the Feed assert below
			// shows.
			CollectorParametersCollection cpc = new TestCollector().GetStandardArguments(
				new string[] { "20240229", "discard", "self", folder, "extra0", "extra1" });

			Assert.Single(cpc);
			CollectorParameters cp = cpc.Item(0);
			// A plain yyyyMMdd date covers the whole day: 20240229 gives 2024-02-29 00:00:00 to
			// 23:59:59. The leap day also shows that the date is checked against the real
			// calendar.
			Assert.Equal(new DateTime(2024, 2, 29, 0, 0, 0), cp.DateStart);
			Assert.Equal(new DateTime(2024, 2, 29, 23, 59, 59), cp.DateEnd);
			Assert.Equal("20240229", cp.LogFileDate);
			Assert.Equal(CollectorParameters.RetentionSetting.Discard, cp.Retention);
			Assert.Equal(Environment.MachineName, cp.Feed);
			// The output folder comes back with one trailing backslash added, so ".\OUTAB12CD"
			// becomes ".\OUTAB12CD\".
			Assert.Equal(folder + "\\", cp.OutputFolder);
			Assert.True(Directory.Exists(Path.Combine(folder.Substring(2), Environment.MachineName)));
			// Arguments after the fourth become custom parameters named Parameter0, Parameter1 and
			// so on, in the order given.
			Assert.Equal("extra0", cp.CustomParameters["Parameter0"]);
			Assert.Equal("extra1", cp.CustomParameters["Parameter1"]);

			// A keyword names the log after the end of its range.
			cp = new TestCollector().GetStandardArguments(new string[] { "PREDAY", "KEEP", "F1", folder }).Item(0);
			// PREDAY starts at yesterday's midnight. LogFileDate is that day as yyyyMMdd, for
			// example 20240314 when today is 2024-03-15.
			Assert.Equal(DateTime.Today.AddDays(-1), cp.DateStart);
			Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyyMMdd"), cp.LogFileDate);
			Assert.Equal(CollectorParameters.RetentionSetting.Keep, cp.Retention);
		}

		[Fact]
		public void CommandLineErrorsAreArgumentExceptions()
		{
			TestCollector c = new TestCollector();
			// Three arguments fail the count check before any value is read. In 20241340 the month
			// 13 and the day 40 are both out of range. MAYBE is neither KEEP nor DISCARD.
			Assert.Contains("at least 4", Assert.Throws<ArgumentException>(() => c.GetStandardArguments(new string[] { "RNDATE", "KEEP", "F" })).Message);
			Assert.Contains("not a valid log file date", Assert.Throws<ArgumentException>(() => c.GetStandardArguments(new string[] { "20241340", "KEEP", "F", "X" })).Message);
			Assert.Contains("not a valid retention flag", Assert.Throws<ArgumentException>(() => c.GetStandardArguments(new string[] { "RNDATE", "MAYBE", "F", "X" })).Message);
		}

		private static string WriteCollectors(string body)
		{
			string folder = ProgramRun.NewFolder("xml");
			string file = Path.Combine(folder, "c.xml");
			// Every "OUT" in the body is replaced by the fresh folder, so each instance's
			// OutputFolder parameter points there. Its feed subfolder therefore lands beside
			// c.xml.
			File.WriteAllText(file, "<BRABEVIOCollectors><Collectors>" + body.Replace("OUT", folder) + "</Collectors></BRABEVIOCollectors>");
			return file;
		}

		/// <summary>
		/// The {0} placeholder fills both Feed and Extra, so instance n is recognised by feed Fn
		/// and extra xn.
		/// </summary>
		private const string Params = "<Parameters><Parameter name=\"LogDate\" value=\"20240101\"/><Parameter name=\"Feed\" value=\"F{0}\"/><Parameter name=\"OutputFolder\" value=\"OUT\"/><Parameter name=\"Extra\" value=\"x{0}\"/></Parameters>";

		[Fact]
		public void XmlGivesEveryActiveInstanceOrTheNamedOne()
		{
			string file = WriteCollectors(
				"<Collector name=\"Disk\" instanceName=\"A\">" + string.Format(Params, 1) + "</Collector>" +
				"<Collector name=\"Disk\" instanceName=\"B\" Active=\"false\">" + string.Format(Params, 2) + "</Collector>" +
				"<Collector name=\"Disk\" instanceName=\"C\" Active=\"yes\" instanceDescription=\"third\">" + string.Format(Params, 3) + "</Collector>" +
				"<Collector name=\"Other\" instanceName=\"A\">" + string.Format(Params, 4) + "</Collector>");

			// The collector name matches case-insensitively ("disk" finds "Disk"). B is left out
			// because it is not active, and "Other" does not match. A missing Active attribute and
			// Active="yes" both count as active, so A and C come back in file order.
			CollectorParametersCollection all = new TestCollector().GetXMLArguments(new string[] { file, "disk" });
			Assert.Equal(2, all.Count);
			Assert.Equal("F1", all.Item(0).Feed);
			Assert.Equal("F3", all.Item(1).Feed);
			Assert.Equal("x3", all.Item(1).CustomParameters["Extra"]);
			Assert.Equal("third", all.Item(1).InstanceDescription);
			// LogDate 20240101 sets the range to the whole day, so the end is 23:59:59 on
			// 2024-01-01.
			Assert.Equal(new DateTime(2024, 1, 1, 23, 59, 59), all.Item(1).DateEnd);
			Assert.True(Directory.Exists(Path.Combine(Path.GetDirectoryName(file), "F3")));

			// A third argument picks one instance by name, also case-insensitively: "c" selects
			// instance C.
			CollectorParametersCollection one = new TestCollector().GetXMLArguments(new string[] { file, "Disk", "c" });
			Assert.Single(one);
			Assert.Equal("C", one.Item(0).InstanceName);
		}

		[Fact]
		public void XmlErrorsNameWhatIsMissing()
		{
			string file = WriteCollectors(
				"<Collector name=\"Disk\" instanceName=\"B\" Active=\"no\">" + string.Format(Params, 1) + "</Collector>" +
				"<Collector name=\"Odd\" colour=\"red\">" + string.Format(Params, 2) + "</Collector>");
			TestCollector c = new TestCollector();
			Assert.Contains("at least 2 parameters", Assert.Throws<ArgumentException>(() => c.GetXMLArguments(new string[] { file })).Message);
			// With only the inactive instance B, the message names the collector in upper case.
			// Assert.Throws needs the exact type, so this is a plain Exception and not an
			// ArgumentException.
			Assert.Contains("no active instances of collector DISK", Assert.Throws<Exception>(() => c.GetXMLArguments(new string[] { file, "Disk" })).Message);
			string notFound = Assert.Throws<Exception>(() => c.GetXMLArguments(new string[] { file, "Nope", "i9" })).Message;
			Assert.Contains("Collector configuration not found", notFound);
			// The not-found message gives the requested instance name upper-cased, I9 for "i9".
			Assert.Contains("Instance Name: I9", notFound);
			Assert.Contains("Unknown collector attribute 'colour'", Assert.Throws<Exception>(() => c.GetXMLArguments(new string[] { file, "Odd" })).Message);
			Assert.Contains("Unable to load configuration file", Assert.Throws<Exception>(() => c.GetXMLArguments(new string[] { file + ".missing", "Disk" })).Message);
		}

		[Fact]
		public void UsageTextNamesEveryArgument()
		{
			StringWriter sw = new StringWriter();
			TextWriter old = Console.Out;
			// Console output is redirected so the usage text can be read. The finally block puts
			// the original writer back even when a call throws.
			Console.SetOut(sw);
			try
			{
				new TestCollector().ShowUsage(new string[] { "Path", "Depth" }, new string[] { "is the folder", "is the depth" });
				new TestCollector().ShowUsageXML();
			}
			finally
			{
				Console.SetOut(old);
			}
			string text = sw.ToString();
			// The custom argument names are listed in angle brackets after the four standard ones,
			// in the order passed. Each description is printed after its name.
			Assert.Contains("<LogDate> <RetentionFlag> <Feed> <OutputFolder> <Path> <Depth>", text);
			Assert.Contains("<Depth> is the depth", text);
			Assert.Contains("<XML Filename> [<Collector Name>] [<Collector Instance Name>]", text);
		}
	}
}
