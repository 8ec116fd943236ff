/*
 * Contract for a disposable logger whose WriteEvent records one pair of power-off and power-on
 * times for a feed, with file naming and delimiter settings like the print logger's.
 */
using System;
using SelveDex.EventLogItems;

namespace SelveDex.Loggers
{
	interface IUPSLogger : IDisposable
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
			System.DateTime powerOffDateTime,
			System.DateTime powerOnDateTime
			);
	}
}
