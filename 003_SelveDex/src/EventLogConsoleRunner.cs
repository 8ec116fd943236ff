/*
 * Runs the console collector: prints a version banner, reads parameter sets from the command line
 * through the inherited GetXMLArguments, and for each set builds an EventLogProcessor with either
 * a print or a UPS handler. It then scans either a server's System log or a log file over that
 * set's date range. The scan results and elapsed time go to standard output. Environment.ExitCode
 * records whether the run succeeded or failed.
 */
using System;
using SelveDex.EventLogReaders;
using SelveDex.EventEntryHandlers;
using SelveDex.EventLogItems;
using BRABEVIO.Common;
using BRABEVIO.Common.Collectors;

namespace SelveDex
{
	/// <summary>
	/// Inherits argument parsing, usage display and the EXITCODE_ constants from CollectorBase;
	/// Main calls only Run.
	/// </summary>
	class EventLogConsoleRunner : CollectorBase
	{
		/// <summary>
		/// Subscribed to each processor's progress event but empty, so record counts reported
		/// during a scan are discarded.
		/// </summary>
		private void EventLogProcessorProgressCallback(
			uint	recordsRead,
			uint	totalRecordCount
			)
		{
		}

		/// <summary>
		/// Displays this application's known command line switches to
		/// standard output.
		/// </summary>
		public void ShowUsage()
		{
			base.ShowUsageXML();
		}

		/// <summary>
		/// Processes the specified command line arguments.
		/// </summary>
		/// <param name="commandLineArguments">
		/// and array containing the command line switches.
		/// </param>
		public void Run(string[] commandLineArguments)
		{
			System.DateTime dtScanStart;
			System.TimeSpan tsScanDuration;
			CollectorParametersCollection commandLineArgs = null;
			string sLogSource = null;
			string sLogType = null;
			string sEventType = null;
			// Placeholders {0} to {3} are filled in order from the executing assembly's file
			// version fields passed below.
			string sBanner =
				   "\n{0} {1}"		// Product name, version.
				+  "\n  {2}"		// Description
				+  "\n  {3}"		// Copyright.
				+  "\n";
			System.Console.WriteLine(
					sBanner,
					System.Diagnostics.FileVersionInfo.GetVersionInfo(
						System.Reflection.Assembly.GetExecutingAssembly().Location
					).OriginalFilename,
					System.Diagnostics.FileVersionInfo.GetVersionInfo(
						System.Reflection.Assembly.GetExecutingAssembly().Location
					).FileVersion,
					System.Diagnostics.FileVersionInfo.GetVersionInfo(
						System.Reflection.Assembly.GetExecutingAssembly().Location
					).Comments,
					System.Diagnostics.FileVersionInfo.GetVersionInfo(
						System.Reflection.Assembly.GetExecutingAssembly().Location
					).LegalCopyright
					);
			try
			{
				// Each element is one parameter set, and the loop body runs a complete, separate
				// scan for it, so several sets give several scans in sequence.
				commandLineArgs = this.GetXMLArguments(commandLineArguments);
				foreach (CollectorParameters cpParameters in commandLineArgs)
				{
					// Get the SourceName from the command line items.
					sLogSource = cpParameters.CustomParameters["LogSource"];
					// A null or empty value throws before any handler is built, and the catch
					// below ends the whole run, so any later sets are never scanned.
					if (sLogSource == null || sLogSource.Length == 0)
					{
						throw new System.ArgumentException("Log source not specified.");
					}

					// Get the LogType from the command line items.
					sLogType = cpParameters.CustomParameters["LogType"];
					if (sLogType == null || sLogType.Length == 0)
					{
						throw new System.ArgumentException("Log type not specified.");
					}

					// Get the EventType from the command line items.
					sEventType = cpParameters.CustomParameters["EventType"];
					if (sEventType == null || sEventType.Length == 0)
					{
						throw new System.ArgumentException("Event type not specified.");
					}

					// A new processor is made for each set, so a handler registered for one set is
					// not added to the processor of another.
					EventLogProcessor	processorSystem = null;
					// Upper-casing makes the match case-insensitive: "print", "Print" and "PRINT"
					// all select the print handler.
					if (sEventType.ToUpper() == "PRINT")
					{
						EventEntryHandlerPrint	pLogApplication = new EventEntryHandlerPrint("resource");
						pLogApplication.Feed = cpParameters.Feed;
						pLogApplication.LogFileName = cpParameters.LogFileName;

						if (processorSystem == null)
						{
							processorSystem = new EventLogProcessor();
							processorSystem.ProcessReadProgress += new EventLogProcessorProgressDelegate(EventLogProcessorProgressCallback);
						}

						// Handlers are added before any scan starts; this and the UPS branch are
						// the only places that register one.
						processorSystem.AddLogHandler(pLogApplication);
					}
					else if (sEventType.ToUpper() == "UPS")
					{
						EventEntryHandlerUPS	pLogApplication = new EventEntryHandlerUPS("resource");
						pLogApplication.Feed = cpParameters.Feed;
						pLogApplication.LogFileName = cpParameters.LogFileName;

						if (processorSystem == null)
						{
							processorSystem = new EventLogProcessor();
							processorSystem.ProcessReadProgress += new EventLogProcessorProgressDelegate(EventLogProcessorProgressCallback);
						}

						processorSystem.AddLogHandler(pLogApplication);
					}
					else
					{
						throw new System.ArgumentException("'" + sEventType + "' is not a valid event type. Event type must be PRINT.");
					}

					System.Console.WriteLine();
					System.Console.WriteLine("Argument Summary:");
					System.Console.WriteLine("  Log Date:                  {0}", cpParameters.LogFileDate);
					// Any retention value other than Keep is reported as Discard.
					if (cpParameters.Retention == CollectorParameters.RetentionSetting.Keep)
					{
						System.Console.WriteLine("  Retention:                 {0}", "Keep");
					}
					else
					{
						System.Console.WriteLine("  Retention:                 {0}", "Discard");
					}
					System.Console.WriteLine("  Feed:                      {0}", cpParameters.Feed);
					System.Console.WriteLine("  Output Folder:             {0}", cpParameters.OutputFolder);
					System.Console.WriteLine("  Log Source:                {0}", sLogSource);
					System.Console.WriteLine("  Log Type:                  {0}", sLogType);
					System.Console.WriteLine("  Event Type:                {0}", sEventType);
					// The description is printed only when an instance name is set, whatever the
					// description holds.
					if (cpParameters.InstanceName != null)
					{
						System.Console.WriteLine("  Instance Name:             {0}", cpParameters.InstanceName);
						System.Console.WriteLine("  Instance Description:      {0}", cpParameters.InstanceDescription);
					}
					System.Console.WriteLine();

					// The log type is checked only after the summary is printed, so an invalid
					// type still shows its summary before the argument error.
					if (sLogType.ToUpper() != "SERVER" && sLogType.ToUpper() != "FILE")
					{
						throw new System.ArgumentException("'" + sLogType + "' is not a valid log type. Log Type must be SERVER or FILE.");
					}

					System.Console.Write("Scanning ");

					switch (sLogType.ToUpper())
					{
						case "SERVER":
							System.Console.Write("server ");
							break;
						case "FILE":
							System.Console.Write("file ");
							break;
					}

					System.Console.Write("{0} for ", sLogSource);

					switch (sEventType.ToUpper())
					{
						case "PRINT":
							System.Console.Write("print ");
							break;
						case "UPS":
							System.Console.Write("UPS ");
							break;
						default:
							System.Console.Write("unknown ");
							break;
					}

					System.Console.WriteLine("events...\n");

					// Timing starts here, so the banner and the summary output are left out of the
					// elapsed time.
					dtScanStart = System.DateTime.Now;
					if (sLogType.ToUpper() == "SERVER")
					{
						if (processorSystem != null)
						{
							EventLogProcessParameters	pProcessParameters = new EventLogProcessParameters();
							pProcessParameters.SourceName = sLogSource;
							// Server scans always read the System log; the file path below sets no
							// LogName.
							pProcessParameters.LogName = "System";
							pProcessParameters.DateStart = cpParameters.DateStart;
							pProcessParameters.DateEnd = cpParameters.DateEnd;
							// Both paths use a reader buffer size of 8192, and DateStart and
							// DateEnd come straight from the parameter set.
							pProcessParameters.ReaderBufferSize= 8192;
							processorSystem.ProcessLogFromServer(pProcessParameters);
						}
					}
					else if (sLogType.ToUpper() == "FILE")
					{
						if (processorSystem != null)
						{
							EventLogProcessParameters	pProcessParameters = new EventLogProcessParameters();
							pProcessParameters.SourceName = sLogSource;
							pProcessParameters.DateStart = cpParameters.DateStart;
							pProcessParameters.DateEnd = cpParameters.DateEnd;
							pProcessParameters.ReaderBufferSize= 8192;
							processorSystem.ProcessLogFromFile(pProcessParameters);
						}
					}

					if (processorSystem != null) System.Console.WriteLine(processorSystem.ResultsMessage);

					// Only hours, minutes, seconds and milliseconds are printed, so whole days are
					// dropped: 1 minute 5.25 seconds prints 00:01:05.250, and 25 hours prints
					// 01:00:00.000.
					tsScanDuration = System.DateTime.Now - dtScanStart;
					System.Console.WriteLine("Elapsed Scan Time: {0}:{1}:{2}.{3}",
						tsScanDuration.Hours.ToString("00"),
						tsScanDuration.Minutes.ToString("00"),
						tsScanDuration.Seconds.ToString("00"),
						tsScanDuration.Milliseconds.ToString("000")
						);

					// Set after each finished set; an exception in a later set replaces it with
					// failure. With no parameter sets the loop never runs, and no exit code is
					// assigned here.
					System.Environment.ExitCode = EXITCODE_SUCCESS;
				}
			}
			catch(System.ArgumentException exArgument)
			{
				// Argument errors end the run with the usage text and no stack trace.
				System.Environment.ExitCode = EXITCODE_FAILURE;
				System.Console.WriteLine("\nArgument error: {0} \n", exArgument.Message);
				this.ShowUsage();
			}
			catch(System.Exception exApp)
			{
				System.Environment.ExitCode = EXITCODE_FAILURE;
				// Any other exception prints its message and stack trace, plus those of one level
				// of inner exception.
				System.Console.WriteLine("\nError: {0} \n{1}", exApp.Message, exApp.StackTrace);
				if (exApp.InnerException != null)
				{
					System.Console.WriteLine("\nInner Error: {0} \n{1}", exApp.InnerException.Message, exApp.InnerException.StackTrace);
				}
			}
		}
	}

		public class BRABEVIOEventLogConsole
		{
			public static void Main(
				string[] args)
			{
				// Main only builds a runner and passes it the raw arguments; all output and the
				// exit code come from Run.
				EventLogConsoleRunner	runner = new EventLogConsoleRunner();
				runner.Run(args);
			}
		}
}
