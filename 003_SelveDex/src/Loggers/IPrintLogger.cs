/*
 * Contract for a disposable logger that writes one event item for a feed on each WriteEvent call,
 * into a file set by path, prefix, name and extension.
 */
using System;
using SelveDex.EventLogItems;

namespace SelveDex.Loggers
{
	interface IPrintLogger : IDisposable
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

		bool WriteEvent(
			string		feed,
			EventLogItem	eventItem
			);
	}
}
