/*
 * Reads one or more collector parameter sets from XML-based arguments. For each set, it scans the
 * requested path, or every existing C$ to Z$ share on the feed host, and logs one record per
 * directory. Within each set it trims and parses the custom options with fallbacks, tries to
 * enable backup privilege, picks a multi- or single-threaded collector for each path, times the
 * scan and writes every DirectorySummary through one logger. Any exception stops all further sets,
 * and the exit code reflects the last outcome.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections;
using System.Threading;

using BRABEVIO.Common.Collectors;
using BRABEVIO.Common.IO;
using BRABEVIO.WinDisk.Loggers;
using BRABEVIO.WinDisk.FileSystemTreeCollector;
using BRABEVIO.WinDisk.FileSystemScanner;

namespace VallaVik
{
	/// <summary>
	/// Supports an XML-based, multiple-instance tool that serves as a base 
	/// implementation of other BRABEVIO windows-based stat/count collectors.
	/// </summary>
	internal class VallaVikRunner : CollectorBase
	{
		/// <summary>
		/// These are byte sizes for the Units option; each is 1024 times the one before.
		/// </summary>
		private const long UNITS_BYTES 	= 1;
		private const long UNITS_KB 	= UNITS_BYTES * 1024;
		private const long UNITS_MB 	= UNITS_KB * 1024;
		private const long UNITS_GB 	= UNITS_MB * 1024;

		/// <summary>
		/// Collectors raise this handler, possibly from pool threads, to report a directory that
		/// failed to enumerate or scan.
		/// </summary>
		private void MessageDisplay(string msg)
		{
			System.Console.WriteLine(msg);
		}

		public void ShowUsage()
		{
			base.ShowUsageXML();
		}

		public void Run(string[] commandLineArguments)
		{
			CollectorParametersCollection colElements = null;

			try
			{
				// show banner as the first thing we do
				Console.WriteLine("\n{0} {1}\n  {2}\n  {3}\n", 
					FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).OriginalFilename,
					FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion, 
					FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).Comments, 
					FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).LegalCopyright);

				// GetXMLArguments yields one CollectorParameters per instance, and the sets are
				// handled in order.
				colElements = base.GetXMLArguments(commandLineArguments);
				foreach(CollectorParameters param in colElements)
				{
					// custom argument defaults
					string pathToScan   = null;
					bool   fileOwnerDetails = false;
					int    numLevels	= 1;
					// GB is the default here, and it always replaces LoggerOptions' MB default
					// because Units is assigned below.
					long   units		= UNITS_GB;
					string unitsArg		= null;
				
					IFSTreeCollector treeCollector	= null;
					IEnumerable treeDetails			= null;
					ArrayList pathsToScan = new ArrayList();

					// Find the argument we need...
					pathToScan = param.CustomParameters["PathToScan"];
					// PathToScan is the only required option; an empty or null value raises
					// ArgumentException, and the catch below then prints usage.
					if (pathToScan == null || pathToScan.Length == 0)
						throw new System.ArgumentException("Path to scan not specified.");

					// remove slashes that may impede directory correlation via remote APIs; a drive
					// root keeps its slash, as C: alone is the drive's current folder.
					if (pathToScan.EndsWith(@"\") && !pathToScan.EndsWith(@":\"))
						pathToScan = pathToScan.Substring(0, pathToScan.Length - 1);

					// set optional values...
					try{fileOwnerDetails = (param.CustomParameters["CollectFileOwnerDetails"].ToUpper() == "TRUE");} 
					catch{fileOwnerDetails =false;}

					// Any parse failure, whether from a missing or a non-integer value, leaves the
					// level count at 1.
					try{numLevels = Int32.Parse(param.CustomParameters["NumberOfLevels"]);} 
					catch{numLevels = 1;}

					try
					{
						// ToUpper makes the names case-insensitive; a null value throws here and
						// falls back to GB.
						unitsArg = param.CustomParameters["Units"].ToUpper();

						if (unitsArg == "BYTES")
							units = UNITS_BYTES;
						else if (unitsArg == "KB")
							units = UNITS_KB;
						else if (unitsArg == "MB")
							units = UNITS_MB;
						else if (unitsArg == "GB")
							units = UNITS_GB;
						else
						{
							// Any other integer is used directly as a unit size in bytes, e.g.
							// "500" gives 500, while non-numeric text gives GB.
							try{units = Int32.Parse(unitsArg);}
							catch{units = UNITS_GB;}
						}
					} 
					catch
					{
						units = UNITS_GB;
					}
			
					// Summarize the actual arguments we're passing...
					Console.WriteLine("Argument Summary:");
					Console.WriteLine("  Log Date:                  {0}", param.LogFileDate);
					if (param.Retention == CollectorParameters.RetentionSetting.Keep)
						Console.WriteLine("  Retention:                 Keep");
					else
						Console.WriteLine("  Retention:                 Discard");
					Console.WriteLine("  Feed:                      {0}", param.Feed);
					Console.WriteLine("  Output Folder:             {0}", param.OutputFolder);
					Console.WriteLine("  Path To Scan:              {0}", pathToScan);
					Console.WriteLine("  Collect Owner Details:     {0}", fileOwnerDetails.ToString());
					Console.WriteLine("  Number of Levels:          {0}", numLevels.ToString());

					if (param.InstanceName != null)
					{
						Console.WriteLine("  Instance Name:             {0}", param.InstanceName);
						Console.WriteLine("  Instance Description:      {0}", param.InstanceDescription);
					}
					Console.Write("  Units:                     ");
					// Named values are printed by name, so a numeric "1024" is shown as KB.
					if (units == UNITS_BYTES)
						Console.WriteLine("Bytes");
					else if (units == UNITS_KB)
						Console.WriteLine("KB");
					else if (units == UNITS_MB)
						Console.WriteLine("MB");
					else if (units == UNITS_GB)
						Console.WriteLine("GB");
					else
						Console.WriteLine(units);

					Console.WriteLine();

					// enable backup privilege, required to read everything
					try
					{
						// For a UNC path, the server name is everything after the leading "\\",
						// e.g. "\\srv\share" gives "srv\share"; local paths pass null.
						string serverName = null;
						if (pathToScan.StartsWith(@"\\"))
							serverName = pathToScan.Substring(2, pathToScan.Length-2);

						Win32SID.EnableBackupPrivilege(serverName);
					}
					catch(Exception ex)
					{
						// A failure here only warns; the scan still runs with whatever access the
						// process has.
						Console.WriteLine(@"Unable to set Backup privilege: " + ex.Message + @" Not all directories may be accessible.");
					}

					// "ALL" is case-insensitive and expands to the administrative drive shares on
					// the host named by Feed.
					if (pathToScan.ToUpper() == "ALL")
					{
						// 'Z' - 'C' + 1 is 24, so drives C through Z are probed, e.g. "\\srv1\D$";
						// only the shares that exist are kept.
						for(int i = 0; i < ('Z' - 'C' + 1); i++)
						{
							char driveLetter = (char)('C' + i);

							string curPath = @"\\" + param.Feed + @"\" + driveLetter + @"$";
							if (Directory.Exists(curPath))
								pathsToScan.Add(curPath);
						}
					}
					else
					{
						pathsToScan.Add(pathToScan);
					}

					long totalTicks = 0;
					// One logger is shared by every path of this instance and is disposed once
					// after the loop.
					ILogger logger = new LoggerResource();
					logger.LogFileName = param.LogFileName;

					LoggerOptions loggerOptions = new LoggerOptions();
					loggerOptions.Units = units;
					loggerOptions.DateStart = param.DateStart;
					loggerOptions.DateEnd = param.DateEnd;

					foreach(string curPath in pathsToScan)
					{
						// The multi-threaded collector is chosen for UNC paths or when the
						// affinity mask, read as a number, exceeds 1; a mask allowing only the
						// first CPU is 1 and selects the single-threaded collector.
						if (curPath.StartsWith(@"\\") || 
							(int)Process.GetCurrentProcess().ProcessorAffinity > 1)
						{
							treeCollector = new FSTreeCollectorMT();
						}
						else
						{
							treeCollector = new FSTreeCollectorST();
						}

						treeCollector.CollectOwnerDetails = fileOwnerDetails;
						// A new collector is created for each path, so the handler is subscribed
						// once per collector.
						treeCollector.MessageDisplay += new MessageDisplayDelegate(MessageDisplay);

						Console.WriteLine("Scanning {0}...", curPath);

						// do the real work...
						try
						{
							// Scan the directories...
							long startTicks = Environment.TickCount;
							treeCollector.Run(curPath, out treeDetails);
							long endTicks = Environment.TickCount;
							// TickCount is in milliseconds; TimeSpan.Ticks are 100 ns units, so
							// 1500 ms adds 15,000,000 to totalTicks.
							TimeSpan elapsedTime = TimeSpan.FromMilliseconds(endTicks - startTicks);

							totalTicks += elapsedTime.Ticks;

							// The requested level count is offset by PathUtil.NumLevels of the
							// scanned path before any entries are logged.
							loggerOptions.Levels = numLevels + PathUtil.NumLevels(curPath);
							// Both collectors return an ArrayList of DirectorySummary, already
							// sorted and rolled up.
							ArrayList atreeDetails = (ArrayList)treeDetails; 
							for(int i = 0; i < atreeDetails.Count; i++)
							{
								logger.WriteEntry(param.Feed, (DirectorySummary)atreeDetails[i], loggerOptions);
							}

							// The format is days:hours:minutes:seconds.milliseconds; milliseconds
							// are not padded, so 5 ms prints as ".5".
							Console.WriteLine(@"Scan Time: {0}:{1}:{2}:{3}.{4}", 
								elapsedTime.Days.ToString("00"),
								elapsedTime.Hours.ToString("00"), 
								elapsedTime.Minutes.ToString("00"),
								elapsedTime.Seconds.ToString("00"),
								elapsedTime.Milliseconds.ToString());
							Console.WriteLine();
						}
						catch(Exception ex)
						{
							// Rethrowing ends the loop over instances; remaining paths and
							// instances are not run. The records logged so far are written out.
							logger.Dispose();
							throw ex;
						}
					}

					if (logger != null)
						logger.Dispose();

					// This is set after each instance, and a later failure overwrites it in a
					// catch below.
					Environment.ExitCode = EXITCODE_SUCCESS;
				}
			}
			catch(DirectoryNotFoundException dnfEx)
			{
				// The collectors build this exception from the path itself, so its message is the
				// path that was printed.
				Environment.ExitCode = EXITCODE_FAILURE;
				Console.WriteLine("\nError: Path '{0}' is not valid.\n", dnfEx.Message);
			}
			catch(System.ArgumentException argEx)
			{
				// This catch also receives ArgumentNullException and the other ArgumentException
				// subclasses thrown during the run.
				Environment.ExitCode = EXITCODE_FAILURE;
				Console.WriteLine("\nArgument Error: {0} \n", argEx.Message);
				ShowUsage();
			}
			catch(Exception ex)
			{
				Environment.ExitCode = EXITCODE_FAILURE;
				Console.WriteLine("\nError: {0} \n", ex.Message);
			}
		} // Run(...)

		/// <summary>
		/// Draws a spinner that cycles through | / - \ every 250 ms, using a backspace to overwrite
		/// the previous character. It runs until an exception, such as a thread interrupt, ends it;
		/// that exception is swallowed, and the final backspace erases the spinner.
		/// </summary>
		private void HeartbeatDisplay()
		{
			char[] heartBeatChars = {'|', '/', '-', '\\'};
			// The index starts at 1 because the first character is written before the loop.
			int idx = 1;

			try
			{
				Console.Write(heartBeatChars[0]);

				while(true)
				{
					Thread.Sleep(250);
					Console.Write('\b');
					Console.Write(heartBeatChars[idx++]);

					if (idx >= heartBeatChars.Length)
						idx = 0;
				}
			}
			catch
			{
			}
			finally
			{
				Console.Write('\b');
			}
		}

		/// <summary>
		/// Prints overall counts and then one line per directory.
		/// </summary>
		public static void DisplayDetails(long ticks, IEnumerable dirDetails)
		{
			long totalFiles 	= 0;
			long totalFileSizes = 0;
			ArrayList dirDetailsArr = (ArrayList)dirDetails;

			for(int i = 0; i < dirDetailsArr.Count; i++)
			{
				// Only each directory's own totals are summed, so every file is counted once
				// across the list.
				totalFiles 		+= ((DirectorySummary)dirDetailsArr[i]).TotalFiles;
				totalFileSizes 	+= ((DirectorySummary)dirDetailsArr[i]).TotalFileSize;
			}

			Console.WriteLine("\t# of directories:  " + dirDetailsArr.Count);
			Console.WriteLine("\t# of files:        " + totalFiles.ToString());
			Console.WriteLine("\tsize of all files: " + totalFileSizes);
			Console.WriteLine("\tTicks:             " + ticks);

			Console.WriteLine(@"Details by directory:");
			for(int i = 0; i < dirDetailsArr.Count; i++)
			{
				string units = "";
				DirectorySummary d = (DirectorySummary)dirDetailsArr[i];
				// The size per directory is its own size plus its subtree size, so it includes all
				// descendants.
				long dirSizeMB = d.TotalFileSize + d.TotalFileSizeSubtree;

				units = @"MB";
				// The size is always shown in MB to two decimals, e.g. 3,145,728 bytes prints as
				// 3.00MB.
				decimal ds = (decimal)dirSizeMB / UNITS_MB;

				Console.WriteLine("{0} {1} {2}{3}",
					d.DirectoryName, 
					d.TotalFiles + d.TotalFilesSubtree, 
					ds.ToString("0.00"), 
					units);
			}
			Console.WriteLine();
		}
	}
}
