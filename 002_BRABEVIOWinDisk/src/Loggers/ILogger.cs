/*
 * Defines a disposable log writer that records one DirectorySummary per call, tagged with a feed
 * name and shaped by LoggerOptions.
 */
using System;
using BRABEVIO.WinDisk.FileSystemScanner;

namespace BRABEVIO.WinDisk.Loggers
{
	public interface ILogger : IDisposable
	{
		string LogFileExtension
		{
			get;
			set;
		}
		char LogFileFieldDelimiter
		{
			get;
			set;
		}
		string LogFilePath
		{
			get;
			set;
		}
		string LogFilePrefix
		{
			get;
			set;
		}
		string LogFileName
		{
			get;
			set;
		}
		bool WriteEntry(string feed, DirectorySummary dirSummary, LoggerOptions loggingOptions);
	}
}
