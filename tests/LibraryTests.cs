/*
 * xUnit tests of the shared library's helpers. They cover date keywords and yyyyMMdd parsing, CSR
 * record parsing, writing and reading back, per-header analysis of a CSR file, the two CSV line
 * parsers, and path depth counting. The date ranges are computed from DateTime.Today, so they hold
 * on any run day.
 */
using System;
using System.IO;
using BRABEVIO.Common.Date;
using BRABEVIO.Common.IO;
using BRABEVIO.Common.IO.CSRAnalyzer;
using BRABEVIO.Common.IO.CSRParser;
using BRABEVIO.Common.IO.CSVParser;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>Date keywords, CSR read/write/analyze, CSV parsers, path depth.</summary>
	public class LibraryTests
	{
		/// <summary>
		/// After the header come the start date, an empty end date, the start time, an empty end
		/// time and shift 2. Then a count of 10 and ten identifier name/value pairs, then a count
		/// of 08 and eight rate/value pairs.
		/// </summary>
		private const string Example = "S390DB2,20011029,,20:40:47,,2,10,Account_Code,USRA001,Start_Date,2001302,Shift,2,System_ID,PT71,Work_ID,PROD,DB2_System_ID,PT71,Connection_Name,SERVER,Plan_name,DISTSERV,Authorization_ID,USRA001,Correlation_ID,Program,08,ZZ33,425,ZZ35,2983,ZZ36,58229,ZZ32,135.39,ZZ34,211.5,ZZ37,101.68,ZZ38,123.02,Num_Rcds,425";

		[Fact]
		public void DateKeywordsGiveTheirRangesAroundToday()
		{
			DateTime today = DateTime.Today;
			// DayOfWeek counts from Sunday as 0, so on a Wednesday (3) this steps back three days
			// to Sunday.
			DateTime sunday = today.AddDays(-(int)today.DayOfWeek);
			DateTime month = new DateTime(today.Year, today.Month, 1);
			object[][] expected = new object[][]
			{
				new object[] { "RNDATE", today, today },
				new object[] { "**curday", today, today },
				new object[] { "PREDAY", today.AddDays(-1), today.AddDays(-1) },
				new object[] { "CURWEK", sunday, sunday.AddDays(6) },
				new object[] { "**PREWEK", sunday.AddDays(-7), sunday.AddDays(-1) },
				new object[] { "CURMON", month, month.AddMonths(1).AddDays(-1) },
				new object[] { "PREMON", month.AddMonths(-1), month.AddDays(-1) },
			};
			foreach (object[] e in expected)
			{
				DateTime start, end;
				BRABEVIODate.GetDateRangeFromKeyword((string)e[0], out start, out end);
				Assert.Equal((DateTime)e[1], start);
				// Every keyword range ends at 23:59:59 on its last day; for PREMON that is the day
				// before the first of this month.
				Assert.Equal(((DateTime)e[2]).AddHours(23).AddMinutes(59).AddSeconds(59), end);
			}

			Assert.False(BRABEVIODate.IsValidKeyword("YESTERDAY"));
			Assert.Throws<ArgumentException>(() => { DateTime s, e; BRABEVIODate.GetDateRangeFromKeyword("YESTERDAY", out s, out e); });
			DateTime ds, de;
			BRABEVIODate.ParseDate("20240315", out ds, out de);
			Assert.Equal(new DateTime(2024, 3, 15), ds);
			// ParseDate gives the same midnight as both start and end, unlike a keyword, whose end
			// is 23:59:59.
			Assert.Equal(ds, de);
			Assert.Equal("20240315", BRABEVIODate.FormatDateUS(ds));
			Assert.Throws<FormatException>(() => BRABEVIODate.ParseDate("2024-03-15", out ds, out de));
		}

		[Fact]
		public void ExampleRecordParses()
		{
			CSRRecord r = new CSRRecord();
			r.ParseRecord(Example);
			// The header is stored lower-cased. The empty end date and end time give
			// DateTime.MaxValue.
			Assert.Equal("s390db2", r.RecordHeader);
			Assert.Equal(new DateTime(2001, 10, 29, 20, 40, 47), r.DateStart);
			Assert.Equal(DateTime.MaxValue, r.DateEnd);
			Assert.Equal('2', r.ShiftCode);
			Assert.Equal(10, r.Identifiers.Count);
			Assert.Equal("Account_Code", r.Identifiers.Item(0).Name);
			Assert.Equal("USRA001", r.Identifiers.Item(0).Value);
			Assert.Equal("Program", r.Identifiers.Item(9).Value);
			Assert.Equal(8, r.Resources.Count);
			// Resource 3 is ZZ32 = 135.39. Its precision is the number of digits after the point,
			// 2, while an integer such as 425 gives -1.
			Assert.Equal(135.39m, r.Resources.Item(3).Value);
			Assert.Equal("ZZ32", r.Resources.Item(3).RateCode);
			Assert.Equal(2, r.Resources.Item(3).Precision);
			Assert.Equal(-1, r.Resources.Item(0).Precision);
		}

		[Fact]
		public void BadCountsAndValuesThrowParserErrors()
		{
			CSRRecord r = new CSRRecord();
			// Each record fails at a different field: an identifier count of "x", a resource count
			// of "y" after one identifier pair, and a resource value of "abc".
			Assert.Contains("identifier", Assert.Throws<CSRParserException>(() => r.ParseRecord("H,20240101,20240101,01:00:00,02:00:00,1,x")).Message);
			Assert.Contains("resource fields", Assert.Throws<CSRParserException>(() => r.ParseRecord("H,20240101,20240101,01:00:00,02:00:00,1,1,A,b,y")).Message);
			Assert.Contains("resource value", Assert.Throws<CSRParserException>(() => r.ParseRecord("H,20240101,20240101,01:00:00,02:00:00,1,0,1,R1,abc")).Message);
		}

		[Fact]
		public void WrittenRecordReadsBackAndWritesOutUnchanged()
		{
			string file = Path.Combine(ProgramRun.NewFolder("csr"), "out.txt");
			CSRRecord w = new CSRRecord();
			w.RecordHeader = "WinDisk";
			w.DateStart = new DateTime(2024, 5, 6, 7, 8, 9);
			w.DateEnd = new DateTime(2024, 5, 7, 10, 11, 12);
			w.ShiftCode = '3';
			w.Identifiers.Add(new CSRIdentifier("Path", @"C:\My Files,old"));
			w.Identifiers.Add(new CSRIdentifier("Feed", "F1"));
			w.Resources.Add(new CSRResource("DISKSIZE", 12.5m, 6));
			w.Resources.Add(new CSRResource("DISKFILE", 3m));
			CSRWriter writer = new CSRWriter();
			writer.FileOpen(file, true);
			writer.WriteCSRRecord(w);
			writer.FileClose();
			string line = File.ReadAllLines(file)[0];
			// A value containing a comma is quoted. A resource given precision 6 is written with
			// six decimals (12.500000), while 3m with no precision is written as 3.
			Assert.Equal("WinDisk,20240506,20240507,07:08:09,10:11:12,3,2,Path,\"C:\\My Files,old\",Feed,F1,2,DISKSIZE,12.500000,DISKFILE,3", line);

			CSRReader reader = new CSRReader();
			reader.FileOpen(file);
			Assert.True(reader.FileMoveNext());
			CSRRecord r = reader.CurrentCSRRecord;
			Assert.Equal("windisk", r.RecordHeader);
			Assert.Equal(w.DateStart, r.DateStart);
			Assert.Equal(w.DateEnd, r.DateEnd);
			Assert.Equal('3', r.ShiftCode);
			Assert.Equal(@"C:\My Files,old", r.Identifiers.Item(0).Value);
			Assert.Equal(12.5m, r.Resources.Item(0).Value);
			// The record reads back as the written line with only the header lower-cased.
			Assert.Equal(line.Replace("WinDisk", "windisk"), r.AsServerResourceRecord);
			Assert.False(reader.FileMoveNext());
			reader.FileClose();
		}

		[Fact]
		public void AnalyzeCountsRecordsPerHeaderAndTheDateRange()
		{
			string file = Path.Combine(ProgramRun.NewFolder("analyze"), "in.txt");
			File.WriteAllLines(file, new string[]
			{
				"EvtPrt,20240102,20240102,10:00:00,10:05:00,,1,Feed,A,1,WPRTPRPC,2",
				"WinDisk,20240101,20240101,00:00:00,23:59:59,,1,Feed,A,1,DISKFILE,4",
				"EvtPrt,20240103,20240104,09:00:00,09:30:00,,1,Feed,B,1,WPRTPRPC,5",
			});
			// Records are grouped by lower-cased header. The range runs from the earliest start,
			// 2024-01-01 00:00, to the latest end, 2024-01-04 09:30.
			CSRAnalyzerStats stats = new CSRAnalyzeFile().Analyze(file);
			Assert.Equal(3, stats.RecordCount);
			Assert.Equal(new DateTime(2024, 1, 1), stats.DateRangeStart);
			Assert.Equal(new DateTime(2024, 1, 4, 9, 30, 0), stats.DateRangeEnd);
			Assert.Equal(2, stats.Records.Count);
			Assert.Equal(2, stats.Records.Item("evtprt").Count);
			Assert.Equal(1, stats.Records.Item("windisk").Count);
			// The group keeps the identifiers of its first record, so Feed is A and not the B of
			// the later EvtPrt line.
			Assert.Equal("A", stats.Records.Item("evtprt").Identifiers.Item(0).Value);
		}

		[Fact]
		public void CsvParsersKeepQuotedDelimiters()
		{
			string line = "\"ORG.UNIT\",\"Sample, Test User's Shop\",24,";
			// ByChar removes the enclosing quotes and RegEx keeps them. Both keep the comma inside
			// quotes and return an empty last field after the trailing comma.
			string[] byChar = (string[])new CSVParserByChar().ParseLine(line);
			Assert.Equal(new string[] { "ORG.UNIT", "Sample, Test User's Shop", "24", "" }, byChar);
			string[] byRegEx = (string[])new CSVParserRegEx().ParseLine(line);
			Assert.Equal(new string[] { "\"ORG.UNIT\"", "\"Sample, Test User's Shop\"", "24", "" }, byRegEx);
			CSVParserRegEx semicolons = new CSVParserRegEx();
			semicolons.FieldDelimiter = ';';
			// With ';' as the delimiter a comma no longer splits, and a quoted ';' stays inside
			// its field.
			Assert.Equal(new string[] { "a,b", "\"c;d\"", "e" }, (string[])semicolons.ParseLine("a,b;\"c;d\";e"));
		}

		[Fact]
		public void PathDepthCountsDriveUncAndRootedForms()
		{
			// A drive root and a bare \\host\share count 0 levels. A trailing backslash after the
			// share adds one level, and '/' and '\' both separate levels. "relative" counts 1, but
			// the one-character "x" counts 0.
			Assert.Equal(0, PathUtil.NumLevels(@"C:\"));
			Assert.Equal(2, PathUtil.NumLevels(@"C:\data\logs"));
			Assert.Equal(0, PathUtil.NumLevels(@"\\host\share"));
			Assert.Equal(1, PathUtil.NumLevels(@"\\host\share\"));
			Assert.Equal(2, PathUtil.NumLevels(@"\\host\share\a\b"));
			Assert.Equal(2, PathUtil.NumLevels(@"/tmp/scan\a"));
			Assert.Equal(1, PathUtil.NumLevels("relative"));
			Assert.Equal(0, PathUtil.NumLevels("x"));
		}
	}
}
