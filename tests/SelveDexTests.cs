/*
 * Runs the SelveDex collector end to end through ProgramRun and checks what it prints and writes.
 * Each test writes a collectors file of name=value parameters and runs the program. It then reads
 * the console output and the record file written under the feed's folder. Event logs are built
 * with EvtFile. They are saved either at a path given as LogSource, or under the folder that
 * WINAPI_EVENTLOG_ROOT names, where they are read as a machine's System log. Records are compared
 * as raw lines or parsed with CSRRecord.
 */
using System;
using System.IO;
using BRABEVIO.Common.IO.CSRParser;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>SelveDex run as its user runs it, under the event log stand-in.</summary>
	public class SelveDexTests
	{
		/// <summary>
		/// The log date every test passes as LogDate=20240115. Entries are placed relative to it so
		/// that some fall inside that day and some fall before it.
		/// </summary>
		private static readonly DateTime Day = new DateTime(2024, 1, 15);

		private static string Run(string folder, params string[] parameters)
		{
			string file = ProgramRun.CollectorsFile(folder, "SelveDex", parameters);
			return ProgramRun.Run("SelveDex.exe", true, file, "SelveDex");
		}

		private static string[] Records(string folder, string feed)
		{
			// The record file is named after LogDate and sits in a folder named after the feed. A
			// missing file gives an empty array, so a test that expects no records does not throw.
			string file = Path.Combine(folder, feed, "20240115.txt");
			return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
		}

		/// <summary>
		/// Six entries. The "Other" source and the Print entry with ID 20 are not counted as print
		/// entries, which leaves four. Carol's entry falls the day before, which leaves three in
		/// range. Bob's size "lots" is not a number, so the tests expect a warning and no record
		/// for it, and only two lines come out. After the time, the values are job number,
		/// document, user, printer, port, size in bytes and pages.
		/// </summary>
		private static EvtFile PrintLog()
		{
			EvtFile evt = new EvtFile();
			evt.Add("Print", 10, Day.AddHours(9), "7", "report.doc", "alice", "P1", "IP_10.0.0.5", "5000", "3");
			evt.Add("Print", 10, Day.AddHours(10), "8", "big.pdf", "bob", "P2", "LPT1:", "lots", "9");
			evt.Add("Print", 10, Day.AddDays(-1), "6", "old.doc", "carol", "P1", "LPT1:", "100", "1");
			evt.Add("Print", 20, Day.AddHours(11), "9", "x", "dave", "P1", "LPT1:", "100", "1");
			evt.Add("Other", 10, Day.AddHours(12), "10", "y", "erin", "P1", "LPT1:", "100", "1");
			evt.Add("Print", 10, Day.AddHours(8), "5", "a b.txt", "frank", "P1", "LPT1:", "2048", "1");
			return evt;
		}

		[Fact]
		public void FilePrintEventsInRangeBecomeEvtPrtRecords()
		{
			string folder = ProgramRun.NewFolder("print");
			string log = Path.Combine(folder, "saved", "print.evt");
			PrintLog().Save(log);
			// The log path is passed with backslashes, as a Windows path, and the log is saved in
			// a subfolder of the output folder.
			string output = Run(folder, "LogDate=20240115", "Feed=F1", "OutputFolder=" + folder, "LogSource=" + log.Replace('/', '\\'), "LogType=FILE", "EventType=PRINT");

			Assert.Contains("Read 6 event log entries.", output);
			Assert.Contains("Found 4 print entries; 3 met date range criteria and were logged.", output);
			Assert.Contains("Warning: Bad print job size reported on printer 'P2', job number 8", output);
			string[] lines = Records(folder, "F1");
			Assert.Equal(2, lines.Length);
			CSRRecord r = new CSRRecord();
			// The first record is frank's 08:00 job, even though it was added to the log after
			// alice's 09:00 job.
			r.ParseRecord(lines[0]);
			Assert.Equal("evtprt", r.RecordHeader);
			Assert.Equal(Day.AddHours(8), r.DateStart);
			Assert.Equal("frank", r.Identifiers.Item(1).Value);
			Assert.Equal("a b.txt", r.Identifiers.Item(4).Value);
			// Frank's 2048 bytes are expected as 2 kilobytes.
			Assert.Equal(2m, r.Resources.Item(0).Value);
			// Layout: header, start and end dates, start and end times, an empty field, then 6
			// identifier name/value pairs, then 2 resource pairs. Alice's 5000 bytes appear as 4
			// in WPRTPRKB, so the size is expected in whole kilobytes rounded down.
			Assert.Equal("EvtPrt,20240115,20240115,09:00:00,09:00:00,,6,Feed,F1,UserName,alice,PrinterName,P1,JobNumber,7,JobName,report.doc,PortName,IP_10.0.0.5,2,WPRTPRKB,4,WPRTPRPC,3", lines[1]);
		}

		[Fact]
		public void FileUpsEventsPairIntoOutages()
		{
			string folder = ProgramRun.NewFolder("ups");
			string log = Path.Combine(folder, "ups.evt");
			EvtFile evt = new EvtFile();
			// 1161 at 10:00 opens an outage and the 1150 at 10:01:30 closes it, 90 seconds. The
			// 1150 at 12:00 has no open outage and yields nothing. 1100 at 13:00 opens one, the
			// 1163 ten seconds later does not close it, and the 1150 at 13:05 does, 300 seconds.
			evt.Add("UPS", 1161, Day.AddHours(10));
			evt.Add("UPS", 1150, Day.AddHours(10).AddSeconds(90));
			evt.Add("UPS", 1150, Day.AddHours(12));
			evt.Add("UPS", 1100, Day.AddHours(13));
			evt.Add("UPS", 1163, Day.AddHours(13).AddSeconds(10));
			evt.Add("UPS", 1150, Day.AddHours(13).AddMinutes(5));
			evt.Save(log);
			string output = Run(folder, "LogDate=20240115", "Feed=F2", "OutputFolder=" + folder, "LogSource=" + log, "LogType=FILE", "EventType=UPS");

			Assert.Contains("Found 6 UPS entries; 2 met date range criteria and were logged.", output);
			Assert.Equal(new string[]
			{
				"EvtUPS,20240115,20240115,10:00:00,10:01:30,,1,Feed,F2,2,EVTUPSBT,90,EVTUPSCT,1",
				"EvtUPS,20240115,20240115,13:00:00,13:05:00,,1,Feed,F2,2,EVTUPSBT,300,EVTUPSCT,1",
			}, Records(folder, "F2"));
		}

		[Fact]
		public void ServerReadsTheNamedMachinesSystemLog()
		{
			string folder = ProgramRun.NewFolder("server");
			PrintLog().Save(Path.Combine(folder, "logs", "HOST1", "System.evt"));
			// Makes \\HOST1's System log resolve to logs/HOST1/System.evt.
			Environment.SetEnvironmentVariable("WINAPI_EVENTLOG_ROOT", Path.Combine(folder, "logs"));
			string output = Run(folder, "LogDate=20240115", "Feed=F3", "OutputFolder=" + folder, @"LogSource=\\HOST1", "LogType=SERVER", "EventType=PRINT");

			Assert.Contains(@"Scanning server \\HOST1 for print events...", output);
			Assert.Contains("Found 4 print entries; 3 met date range criteria and were logged.", output);
			Assert.Equal(2, Records(folder, "F3").Length);

			// The log's UTC times are recorded in the machine's time zone, 9 hours ahead in Tokyo.
			ProgramRun.RunIn("Asia/Tokyo", "SelveDex.exe", true, ProgramRun.CollectorsFile(folder, "SelveDex", "LogDate=20240115", "Feed=F5", "OutputFolder=" + folder, @"LogSource=\\HOST1", "LogType=SERVER", "EventType=PRINT"), "SelveDex");
			// Alice's 09:00 UTC entry appears at 18:00 in the F5 feed.
			Assert.StartsWith("EvtPrt,20240115,20240115,18:00:00,18:00:00,,6,Feed,F5,UserName,alice,", Records(folder, "F5")[1]);

			// HOST2 has no saved log. It is named without backslashes, and the error shows it with
			// the \\ prefix.
			output = Run(folder, "LogDate=20240115", "Feed=F3", "OutputFolder=" + folder, "LogSource=HOST2", "LogType=SERVER", "EventType=PRINT");
			Assert.Contains(@"Error: Unable to open 'System' log on \\HOST2: ", output);
		}

		[Fact]
		public void ArgumentErrorsShowUsage()
		{
			string folder = ProgramRun.NewFolder("errors");
			// In each case the last element is the expected error message and the elements before
			// it are the parameters.
			string[][] cases = new string[][]
			{
				new string[] { "LogType=FILE", "EventType=PRINT", "Log source not specified." },
				new string[] { "LogSource=x.evt", "EventType=PRINT", "Log type not specified." },
				new string[] { "LogSource=x.evt", "LogType=FILE", "Event type not specified." },
				new string[] { "LogSource=x.evt", "LogType=REMOTE", "EventType=UPS", "'REMOTE' is not a valid log type. Log Type must be SERVER or FILE." },
				new string[] { "LogSource=x.evt", "LogType=FILE", "EventType=FAX", "'FAX' is not a valid event type." },
			};
			foreach (string[] c in cases)
			{
				// Three fixed parameters plus the case's c.Length - 1 parameters make c.Length +
				// 2. A three-element case gives five.
				string[] parameters = new string[c.Length + 2];
				parameters[0] = "LogDate=20240115";
				parameters[1] = "Feed=F4";
				parameters[2] = "OutputFolder=" + folder;
				Array.Copy(c, 0, parameters, 3, c.Length - 1);
				string output = Run(folder, parameters);
				Assert.Contains("Argument error: " + c[c.Length - 1], output);
				Assert.Contains("Usage is: SelveDex <XML Filename>", output);
			}
		}
	}
}
