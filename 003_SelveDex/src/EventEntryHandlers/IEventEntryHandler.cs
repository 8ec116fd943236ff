/*
 * Declares the contract for a disposable handler that takes event log entries one at a time
 * through ProcessEventEntry, configured with a feed, log file naming settings and a start and end
 * date.
 */
using System;
using SelveDex.EventLogItems;


namespace SelveDex.EventEntryHandlers
{
	interface IEventEntryHandler : IDisposable
	{
		string Feed
		{
			get;
			set;
		}

		string LogFileFieldDelimiter
		{
			get;
			set;
		}

		string LogFileName
		{
			get;
			set;
		}

		string LogFilePrefix
		{
			get;
			set;
		}

		string LogFilePath
		{
			get;
			set;
		}

		string LogFileExtension
		{
			get;
			set;
		}

		string ResultsMessage
		{
			get;
		}

		System.DateTime DateStart
		{
			get;
			set;
		}

		System.DateTime DateEnd
		{
			get;
			set;
		}

		bool ProcessEventEntry(EventLogItem EventItem);
	}
}
