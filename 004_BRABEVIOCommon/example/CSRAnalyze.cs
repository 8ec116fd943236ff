using System;
using BRABEVIO.Common.IO.CSRAnalyzer;

namespace BRABEVIO.Examples
{
	/// <summary>
	/// Prints the record count, the date range and each record header with its count for the CSR
	/// file named on the command line.
	/// </summary>
	public class CSRAnalyze
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("Usage is: CSRAnalyze <CSR file>");
				return 1;
			}

			CSRAnalyzerStats stats = new CSRAnalyzeFile().Analyze(args[0]);
			Console.WriteLine("Records:    {0}", stats.RecordCount);
			Console.WriteLine("Date range: {0:yyyy-MM-dd HH:mm:ss} - {1:yyyy-MM-dd HH:mm:ss}", stats.DateRangeStart, stats.DateRangeEnd);
			for (int i = 0; i < stats.Records.Count; i++)
			{
				Console.WriteLine("  {0,-20} {1}", stats.Records.Item(i).RecordHeader, stats.Records.Item(i).Count);
			}
			return 0;
		}
	}
}
