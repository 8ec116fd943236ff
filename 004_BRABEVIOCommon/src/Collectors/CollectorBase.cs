using System;
using System.Diagnostics;
using BRABEVIO.Common.Date;

namespace BRABEVIO.Common.Collectors
{
	/// <summary>
	/// CollectorBase packages the majority of the complex collector command-line argument parsing
	/// into a simple interface.
	/// </summary>
	public abstract class CollectorBase
	{
		/// <summary>
		/// Exit codes for a collector process, rising with severity. These are instance fields, so
		/// they are read through a collector object.
		/// </summary>
		public readonly int EXITCODE_SUCCESS = 0;
		public readonly int EXITCODE_WARNING = 8;
		public readonly int EXITCODE_FAILURE = 16;

		/// <summary>
		/// CollectorBase constructor.
		/// </summary>
		protected CollectorBase()
		{
			
		}

		/// <summary>
		/// Returns a class containing the common BRABEVIO-level collector parameters.
		/// </summary>
		public virtual CollectorParametersCollection GetStandardArguments(string[] cmdLineArgs)
		{
			// Expects LogDate, retention flag, feed and output folder in that order, and always
			// returns exactly one parameter set.
			return CollectorParametersInitializer.InitializeFromCommandLine(cmdLineArgs);
		}

		/// <summary>
		/// Returns a CollectorParametersCollection instance describing the arguments used to invoke this collector.
		/// </summary>
		public virtual CollectorParametersCollection GetXMLArguments(string[] cmdLineArgs)
		{
			// Expects the XML file name, the collector name and optionally an instance name; may
			// return several parameter sets.
			return CollectorParametersInitializer.InitializeFromXML(cmdLineArgs);
		}
		
		/// <summary>
		/// Writes a usage statement (describing the standard parameters and the parameter array) to the console.
		/// </summary>
		public virtual void ShowUsage(string[] argNames, string[] argDescriptions)
		{
			Console.Write("Usage is: {0} <LogDate> <RetentionFlag> <Feed> <OutputFolder>", Process.GetCurrentProcess().ProcessName);
			for (int i=0; i<argNames.Length; ++i)
			{
				Console.Write(" <{0}>",argNames[i]);
			}
			Console.WriteLine();

			Console.WriteLine("\n\t where:");
			Console.WriteLine("\n\t <LogDate> is the keyword (RNDATE, PREDAY, CURDAY, etc) or actual date in YYYYMMDD format for selection from the event log, and");
			Console.WriteLine("\n\t <RetentionFlag> is a keyword (Keep or Discard) describing what to do with the log after it has been copied over and processed, and");
			Console.WriteLine("\n\t <Feed> is the name of the server where the log file was created or SELF which uses the Servername where this script is running");
			Console.WriteLine("\n\t <OutputFolder> is the folder where the output file will be placed. Preferably a UNC to the BRABEVIO Server machine, and");

			// argDescriptions must hold at least as many entries as argNames, paired by index.
			for (int i=0; i<argNames.Length; ++i)
			{
				Console.Write("\n\t <{0}> {1}",argNames[i], argDescriptions[i]);
				if (i!=argNames.Length-1)
				{
					Console.WriteLine(", and");
				}
				else
				{
					Console.WriteLine();
				}
			}
		}

		/// <summary>
		/// Writes a usage statement (describing the XML invocation parameters).
		/// </summary>
		public virtual void ShowUsageXML()
		{
			Console.WriteLine("Usage is: {0} <XML Filename> [<Collector Name>] [<Collector Instance Name>]", Process.GetCurrentProcess().ProcessName);
		}
	}
}
