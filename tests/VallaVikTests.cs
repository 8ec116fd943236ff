/*
 * Runs the VallaVik disk scanner through ProgramRun on a small directory tree and reads back the
 * windisk records it writes. There is one record per folder, keyed by the folder's backslash path,
 * with a file count and a total size. One test calls FSTreeCollectorST directly to check per-owner
 * totals. Another backs a drive share with a temp folder to check the ALL mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BRABEVIO.Common.IO.CSRParser;
using BRABEVIO.WinDisk.FileSystemScanner;
using BRABEVIO.WinDisk.FileSystemTreeCollector;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>VallaVik run as its user runs it, under the Windows API stand-in.</summary>
	public class VallaVikTests
	{
		/// <summary>tree: 1 file of 1000 bytes; a: 2048 + 3000; a/a1: 4096; a/a1/a11: 5000; b: 100.</summary>
		private static string MakeTree(string folder)
		{
			// Sizes total 15,244 bytes: 1,000 at the top, 5,048 in a, 4,096 in a1, 5,000 in a11
			// and 100 in b.
			string tree = Path.Combine(folder, "tree");
			Directory.CreateDirectory(Path.Combine(tree, "a", "a1", "a11"));
			Directory.CreateDirectory(Path.Combine(tree, "b"));
			File.WriteAllBytes(Path.Combine(tree, "f1"), new byte[1000]);
			File.WriteAllBytes(Path.Combine(tree, "a", "f2"), new byte[2048]);
			File.WriteAllBytes(Path.Combine(tree, "a", "f3"), new byte[3000]);
			File.WriteAllBytes(Path.Combine(tree, "a", "a1", "f4"), new byte[4096]);
			File.WriteAllBytes(Path.Combine(tree, "a", "a1", "a11", "f5"), new byte[5000]);
			File.WriteAllBytes(Path.Combine(tree, "b", "f6"), new byte[100]);
			return tree;
		}

		/// <summary>Folder name -> (DISKFILE, DISKSIZE) of the WinDisk records in the feed's file.</summary>
		private static Dictionary<string, decimal[]> ReadRecords(string output, string feed, string logDate)
		{
			Dictionary<string, decimal[]> found = new Dictionary<string, decimal[]>();
			CSRReader reader = new CSRReader();
			reader.FileOpen(Path.Combine(output, feed, logDate + ".txt"));
			while (reader.FileMoveNext())
			{
				CSRRecord r = reader.CurrentCSRRecord;
				Assert.Equal("windisk", r.RecordHeader);
				Assert.Equal(feed, r.Identifiers.Item(0).Value);
				// Resource 0 is the file count and resource 1 is the size in the requested units.
				found[r.Identifiers.Item(1).Value] = new decimal[] { r.Resources.Item(0).Value, r.Resources.Item(1).Value };
			}
			reader.FileClose();
			return found;
		}

		private static string RunVallaVik(string folder, params string[] parameters)
		{
			string file = ProgramRun.CollectorsFile(folder, "VallaVik", parameters);
			return ProgramRun.Run("VallaVik.exe", true, file, "VallaVik");
		}

		[Fact]
		public void PlainPathGivesOneRecordPerFolderDownToTheLevel()
		{
			string folder = ProgramRun.NewFolder("plain");
			string tree = MakeTree(folder);
			// With one level, folders below the first level fold into their level-one parent. The
			// top folder counts only its own file.
			string output = RunVallaVik(folder, "LogDate=20240101", "Feed=F1", "OutputFolder=" + folder, "PathToScan=" + tree, "NumberOfLevels=1", "Units=BYTES");
			Assert.Contains("Scan Time:", output);

			Dictionary<string, decimal[]> r = ReadRecords(folder, "F1", "20240101");
			Assert.Equal(3, r.Count);
			Assert.Equal(new decimal[] { 1, 1000 }, r[tree]);
			// a holds f2, f3, f4 and f5: 2,048 + 3,000 + 4,096 + 5,000 = 14,144 bytes in 4 files.
			Assert.Equal(new decimal[] { 4, 14144 }, r[tree + @"\a"]);
			Assert.Equal(new decimal[] { 1, 100 }, r[tree + @"\b"]);
		}

		[Fact]
		public void UncPathWithOwnersGivesTheSameRecordsInOtherUnits()
		{
			string folder = ProgramRun.NewFolder("unc");
			MakeTree(folder);
			// Turns "/tmp/x" into "\\tmp\x" by prefixing one backslash. The trailing backslash
			// passed in PathToScan does not appear in the record keys.
			string unc = @"\" + folder.Replace('/', '\\') + @"\tree";
			string output = RunVallaVik(folder, "LogDate=20240101", "Feed=F2", "OutputFolder=" + folder, "PathToScan=" + unc + @"\", "NumberOfLevels=2", "Units=KB", "CollectFileOwnerDetails=TRUE");
			Assert.Contains("Collect Owner Details:     True", output);
			Assert.DoesNotContain("Unable to set Backup privilege", output);
			Assert.DoesNotContain("Error", output);

			Dictionary<string, decimal[]> r = ReadRecords(folder, "F2", "20240101");
			Assert.Equal(4, r.Count);
			// Kilobytes are kept to six places with ties going to the even digit. 1000/1024 =
			// 0.9765625 becomes 0.976562, and a's 5,048/1024 = 4.9296875 becomes 4.929688.
			Assert.Equal(new decimal[] { 1, 0.976562m }, r[unc]);
			Assert.Equal(new decimal[] { 2, 4.929688m }, r[unc + @"\a"]);
			// At two levels, a1 holds f4 and f5: 9,096/1024 = 8.8828125, which becomes 8.882812.
			Assert.Equal(new decimal[] { 2, 8.882812m }, r[unc + @"\a\a1"]);
			Assert.Equal(new decimal[] { 1, 0.097656m }, r[unc + @"\b"]);
		}

		[Fact]
		public void EachFileCountsUnderItsOwnOwner()
		{
			string folder = ProgramRun.NewFolder("owners");
			File.WriteAllBytes(Path.Combine(folder, "a"), new byte[10]);
			File.WriteAllBytes(Path.Combine(folder, "b"), new byte[200]);
			// File a goes to nobody. File b stays with the running user, which the test expects to
			// be root.
			System.Diagnostics.Process.Start("chown", "nobody " + Path.Combine(folder, "a")).WaitForExit();

			FSTreeCollectorST collector = new FSTreeCollectorST();
			collector.CollectOwnerDetails = true;
			IEnumerable dirs;
			collector.Run(folder, out dirs);
			IEnumerator first = dirs.GetEnumerator();
			Assert.True(first.MoveNext());
			DirectorySummary dir = (DirectorySummary)first.Current;
			// Owner keys are the machine name, a backslash and the user name.
			OwnerDetail nobody = (OwnerDetail)dir.OwnerDetails[Environment.MachineName + @"\nobody"];
			OwnerDetail root = (OwnerDetail)dir.OwnerDetails[Environment.MachineName + @"\root"];
			Assert.Equal(2, dir.OwnerDetails.Count);
			Assert.Equal(new long[] { 1, 10, 1, 200 }, new long[] { nobody.TotalFiles, nobody.TotalFileSize, root.TotalFiles, root.TotalFileSize });
		}

		[Fact]
		public void AllScansTheFeedsDriveShares()
		{
			string folder = ProgramRun.NewFolder("all");
			// With Feed=tmp and PathToScan=ALL, the scan is expected to reach \\tmp\Y$. This
			// folder in the temp directory backs that path, and it is deleted in finally.
			string share = Path.Combine(Path.GetTempPath(), "Y$", Path.GetFileName(folder));
			Directory.CreateDirectory(share);
			File.WriteAllBytes(Path.Combine(share, "g"), new byte[2000]);
			try
			{
				string output = RunVallaVik(folder, "LogDate=20240101", "Feed=tmp", "OutputFolder=" + folder, "PathToScan=ALL", "Units=1000");
				Assert.Contains(@"Scanning \\tmp\Y$...", output);
				Dictionary<string, decimal[]> r = ReadRecords(folder, "tmp", "20240101");
				// Units=1000 divides by 1,000, so 2,000 bytes give 2.
				Assert.Equal(new decimal[] { 1, 2m }, r[@"\\tmp\Y$\" + Path.GetFileName(folder)]);
			}
			finally
			{
				Directory.Delete(share, true);
			}
		}

		[Fact]
		public void ArgumentAndPathErrors()
		{
			string folder = ProgramRun.NewFolder("errors");
			string output = RunVallaVik(folder, "LogDate=20240101", "Feed=F", "OutputFolder=" + folder);
			Assert.Contains("Argument Error: Path to scan not specified.", output);
			Assert.Contains("Usage is: VallaVik", output);
			output = RunVallaVik(folder, "LogDate=20240101", "Feed=F", "OutputFolder=" + folder, "PathToScan=" + folder + "/missing");
			Assert.Contains("Error: Path '" + folder + "/missing' is not valid.", output);
			// A collectors file that names only a different collector is expected to be rejected.
			output = ProgramRun.Run("VallaVik.exe", false, ProgramRun.CollectorsFile(folder, "Other", "LogDate=RNDATE"), "VallaVik", "i1");
			Assert.Contains("Collector configuration not found", output);
		}
	}
}
