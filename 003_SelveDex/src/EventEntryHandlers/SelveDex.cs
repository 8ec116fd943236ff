/*
 * Filters event log entries by source, event ID and an inclusive date range, and turns the matches
 * into log output. Each handler is given one EventLogItem per call to ProcessEventEntry, keeps
 * counters as it goes, and reports them afterwards through ResultsMessage. The print and UPS
 * handlers create their logger on the first event that is actually logged, pick its class from the
 * log type, and dispose it in Dispose; the process handler writes its own daily delimited file.
 * The UPS handler keeps state between calls to pair a power-off with the next restore, so it
 * relies on entries arriving oldest first, as EventLogItemList.OrderByDate sorts them.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using BRABEVIO;
using SelveDex.EventLogItems;
using SelveDex.Loggers;

namespace SelveDex.EventEntryHandlers
{
	/// <summary>
	/// Keeps print job entries (source "print", event ID 10) whose time lies within
	/// DateStart..DateEnd and hands each one to an IPrintLogger, which is created only when the
	/// first such entry is logged.
	/// </summary>
	internal sealed class EventEntryHandlerPrint : IEventEntryHandler, IDisposable
	{
		private DateTime _dateStart;
		private DateTime _dateEnd;
		private string _feed;
		private string _logFileExtension;
		private string _logFileFieldDelimiter;
		private string _logFileName;
		private string _logFilePath;
		private string _logFilePrefix;
		private IPrintLogger _logger;
		private string _logType;

		/// <summary>
		/// _eventCountPrint counts every matching print entry whatever its date, _eventCountLogged
		/// only those inside the date range, and _eventCountExamined every call.
		/// </summary>
		private int _eventCountPrint;
		private int _eventCountLogged;
		private int _eventCountExamined;

		/// <summary>
		/// The log type ("resource" or "detail") picks the logger when the first event is logged.
		/// </summary>
		public EventEntryHandlerPrint(string logType)
		{
			_logType = logType;
		}

		public DateTime DateStart
		{
			set										{			_dateStart = value;												}
			get										{ return	_dateStart;														}
		}

		public DateTime DateEnd
		{
			set										{			_dateEnd = value;												}
			get										{ return	_dateEnd;														}
		}

		public string Feed
		{
			set										{			_feed = value;													}
			get										{ return	_feed;															}
		}

		public string LogFileFieldDelimiter
		{
			set										{			_logFileFieldDelimiter = value;									}
			get										{ return	_logFileFieldDelimiter;											}
		}

		public string LogFileName
		{
			set										{			_logFileName = value;											}
			get										{ return	_logFileName;													}
		}

		public string LogFilePrefix
		{
			set										{			_logFilePrefix = value;											}
			get										{ return	_logFilePrefix;													}
		}

		public string LogFilePath
		{
			set										{			_logFilePath = value;											}
			get										{ return	_logFilePath;													}
		}

		public string LogFileExtension
		{
			set										{			_logFileExtension = value;										}
			get										{ return	_logFileExtension;												}
		}

		public string LogType
		{
			set										{			_logType = value;												}
			get										{ return	_logType;														}
		}

		/// <summary>
		/// Returns false for entries that are not print ID 10 or fall outside the date range,
		/// otherwise returns the logger's WriteEvent result. Both date bounds are inclusive; if
		/// DateEnd is never set it stays DateTime.MinValue and nothing passes.
		/// </summary>
		public bool ProcessEventEntry(EventLogItem eventItem)
		{
			_eventCountExamined++;
			if (eventItem.Source != null)
			{
				// ToLower makes the source match case-insensitive, so "Print" and "PRINT" both
				// match.
				if (eventItem.Source.ToLower().Equals("print"))
				{
					if (eventItem.EventID == 10)
					{
						_eventCountPrint++;
						if (eventItem.TimeGenerated.CompareTo(_dateStart) >= 0)
						{
							if (eventItem.TimeGenerated.CompareTo(_dateEnd) <= 0)
							{
								_eventCountLogged++;
								// The logger is built once and then reused, so the log file
								// settings and LogType are read only at this point; setting them
								// after the first logged entry does not reach the logger.
								if (_logger == null)
								{
									if (_logType == "detail")
									{
										_logger = new PrintLoggerDetail();
									}
									else if (_logType == "resource")
									{
										_logger = new PrintLoggerResource();
									}
									else
									{
										// A log type other than exactly "detail" or "resource"
										// (case matters) fails here, on the first entry that would
										// be logged, not in the constructor.
										throw new System.ArgumentException("log type '" + _logType + "' is not a valid log type.", "LogType");
									}
									if (_logger != null)
									{
										_logger.LogFileExtension	= _logFileExtension;
										_logger.LogFilePath			= _logFilePath;
										_logger.LogFilePrefix		= _logFilePrefix;
										_logger.LogFileName			= _logFileName;
									}
								}
								// The counter was already increased above, so an entry the logger
								// fails to write still counts as logged in ResultsMessage.
								return _logger == null || _logger.WriteEvent(_feed, eventItem);
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Example: 5 print entries with none in range gives "Found 5 print entries; none met date
		/// range criteria."; with 3 in range it reports "3 met date range criteria and were
		/// logged."
		/// </summary>
		public string ResultsMessage
		{
			get
			{
				string resultsMessage;
				resultsMessage = "Found " + _eventCountPrint.ToString() + " print entries";
				if (_eventCountPrint > 0)
				{
					if (_eventCountLogged <= 0)
					{
						resultsMessage += "; none met date range criteria.";
					}
					else
					{
						resultsMessage += "; " + _eventCountLogged.ToString() + " met date range criteria and were logged.";
					}
				}
				else
				{
					resultsMessage += ".";
				}
				return resultsMessage;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the explicit Dispose call releases the logger; the finalizer passes false and
		/// leaves it alone.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_logger != null)
				{
					_logger.Dispose();
				}
			}
		}

		~EventEntryHandlerPrint()
		{
			Dispose(false);
		}

		#endregion
	}

	/// <summary>
	/// Writes each print ID 10 entry within the date range as one delimited line in a daily file,
	/// without a separate logger; columns the event does not supply are written as "-".
	/// </summary>
	internal sealed class EventEntryHandlerProcess : IEventEntryHandler, IDisposable
	{
		private DateTime _dateStart;
		private DateTime _dateEnd;
		private string _feed;
		private string _logFileExtension;
		private string _logFileFieldDelimiter;
		private string _logFileName;
		private string _logFilePath;
		private string _logFilePrefix;

		private int _eventCountHandled;
		private int _eventCountExamined;

		public DateTime DateStart
		{
			set										{			_dateStart = value;												}
			get										{ return	_dateStart;														}
		}

		public DateTime DateEnd
		{
			set										{			_dateEnd = value;												}
			get										{ return	_dateEnd;														}
		}

		public string Feed
		{
			set										{			_feed = value;													}
			get										{ return	_feed;															}
		}

		public string LogFileFieldDelimiter
		{
			set										{			_logFileFieldDelimiter = value;									}
			get										{ return	_logFileFieldDelimiter;											}
		}

		public string LogFileName
		{
			set										{			_logFileName = value;											}
			get										{ return	_logFileName;													}
		}

		public string LogFilePrefix
		{
			set										{			_logFilePrefix = value;											}
			get										{ return	_logFilePrefix;													}
		}

		public string LogFilePath
		{
			set										{			_logFilePath = value;											}
			get										{ return	_logFilePath;													}
		}

		public string LogFileExtension
		{
			set										{			_logFileExtension = value;										}
			get										{ return	_logFileExtension;												}
		}

		/// <summary>
		/// Opens, writes and closes the file on every matching entry, so each call sees the file as
		/// it is on disk at that moment. An IO error or a bad byte count is rethrown to the caller.
		/// </summary>
		public bool ProcessEventEntry(EventLogItem eventItem)
		{
			_eventCountExamined++;
			if (eventItem.Source != null)
			{
				if (eventItem.Source.ToLower().Equals("print"))
				{
					if (eventItem.EventID == 10)
					{
						if (eventItem.TimeGenerated.CompareTo(_dateStart) >= 0)
						{
							if (eventItem.TimeGenerated.CompareTo(_dateEnd) <= 0)
							{
								// Counted before the write, so an entry whose write throws is
								// still included in the handled count.
								_eventCountHandled++;

								// Get current log file information.
								DateTime dateToday		= DateTime.Today;
								// The file name is path + prefix + today's date as yyyyMMdd +
								// extension, simply concatenated, so LogFilePath needs its own
								// trailing separator. Today's date is used, not the event's, so a
								// run that spans midnight starts a new file.
								string logFileFullName	= _logFilePath + _logFilePrefix + dateToday.ToString("yyyyMMdd") + _logFileExtension;
								StreamWriter writer		= null;
								try
								{
									// Create log file - if log file does not exist.
									FileInfo logFileInfo = new FileInfo(logFileFullName);
									// The header is written only when the file is created, so
									// appending to an existing file never repeats it; the header
									// and each data line both have 24 fields.
									if (!logFileInfo.Exists)
									{
										writer = logFileInfo.CreateText();
										// Write CSV header line.
										writer.WriteLine(	"RecordType"		+ _logFileFieldDelimiter +
															"JobID"				+ _logFileFieldDelimiter +
															"MachineName"		+ _logFileFieldDelimiter +
															"UserName"			+ _logFileFieldDelimiter +
															"PrinterName"		+ _logFileFieldDelimiter +
															"PrintServerName"	+ _logFileFieldDelimiter +
															"PrinterShareName"	+ _logFileFieldDelimiter +
															"JobName"			+ _logFileFieldDelimiter +
															"PortName"			+ _logFileFieldDelimiter +
															"SubmitKBytes"		+ _logFileFieldDelimiter +
															"PrintKBytes"		+ _logFileFieldDelimiter +
															"SubmitPageCount"	+ _logFileFieldDelimiter +
															"PrintPageCount"	+ _logFileFieldDelimiter +
															"Copies"			+ _logFileFieldDelimiter +
															"Priority"			+ _logFileFieldDelimiter +
															"SubmitDateTime"	+ _logFileFieldDelimiter +
															"CompleteDateTime"	+ _logFileFieldDelimiter +
															"DuplexType"		+ _logFileFieldDelimiter +
															"FormName"			+ _logFileFieldDelimiter +
															"Orientation"		+ _logFileFieldDelimiter +
															"PrintQuality"		+ _logFileFieldDelimiter +
															"PaperSource"		+ _logFileFieldDelimiter +
															"PaperSize"			+ _logFileFieldDelimiter +
															"ColorOutput");
									}
									else
									{
										writer = logFileInfo.AppendText();
									}

									// Create line and write it to output file.
									StringBuilder lineOut = new StringBuilder();
									lineOut.Append("P");						lineOut.Append(_logFileFieldDelimiter);
									// Uses replacement strings 0, 1, 3, 4, 5 and 6 as job ID, job
									// name, printer, port, byte count and page count, so the event
									// needs at least seven of them.
									lineOut.Append(eventItem.ReplacementStrings[0]);	lineOut.Append(_logFileFieldDelimiter);	// Job ID
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	// Machine Name.
									lineOut.Append(eventItem.UserName);					lineOut.Append(_logFileFieldDelimiter);	// User Name
									lineOut.Append(eventItem.ReplacementStrings[3]);	lineOut.Append(_logFileFieldDelimiter);	// Printer Name
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	// Print Server Name.
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	// Printer Share
									lineOut.Append(eventItem.ReplacementStrings[1]);	lineOut.Append(_logFileFieldDelimiter);	// Job Name
									lineOut.Append(eventItem.ReplacementStrings[4]);	lineOut.Append(_logFileFieldDelimiter);	// Port Name
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	// Submitted Kbytes
									// int.Parse throws on a non-numeric value. Bytes become whole
									// kilobytes rounded down but never below 1: "500" gives 0 and
									// is raised to 1, "5000" gives 4.
									int bytes = int.Parse(eventItem.ReplacementStrings[5]) / 1024;
									if (bytes <= 0)
										bytes = 1;
									lineOut.Append(bytes.ToString());			lineOut.Append(_logFileFieldDelimiter);	// Printed Kbytes
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	// Submitted Pages.
									lineOut.Append(eventItem.ReplacementStrings[6]);	lineOut.Append(_logFileFieldDelimiter);	// Printed Pages
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	// Copies
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	// Job Priority
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	//Submitted Date/Time
									// The event time goes into the completed date/time column in
									// yyyyMMdd HH:mm:ss form; the submitted column stays "-".
									lineOut.Append(eventItem.TimeGenerated.ToString("yyyyMMdd HH:mm:ss"));
																				lineOut.Append(_logFileFieldDelimiter);	//Completed Date/Time
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	//Duplex Mode
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	//Selected Form	Name
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	//Page Orientation
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	//Page Print Quality
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	//Paper Source
									lineOut.Append("-");						lineOut.Append(_logFileFieldDelimiter);	//Paper Size
									lineOut.Append("-");						//Color Output

									writer.WriteLine(lineOut.ToString());
									writer.Close();
								}
								catch (Exception exc)
								{
									throw exc;
								}
								finally
								{
									if (writer != null)
										writer.Close();
								}
								// Any entry that passes the filters and is written returns true;
								// the other paths return false.
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Both numbers come from this instance's counters: handled entries and every entry passed
		/// in.
		/// </summary>
		public string ResultsMessage
		{
			get
			{
				return	"Found " +
							_eventCountHandled.ToString() + 
							" process events out of " + _eventCountExamined.ToString() + 
							" events.";
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
		}

		~EventEntryHandlerProcess()
		{
			Dispose(false);
		}

		#endregion
	}

	/// <summary>
	/// Turns UPS power events into outage records: a power-off event (1100, 1161 or 1163) starts an
	/// outage and the next 1150 ends it, and the logger then receives the feed with the off and
	/// restore times.
	/// </summary>
	internal sealed class EventEntryHandlerUPS : IEventEntryHandler, IDisposable
	{
		private DateTime _dateStart;
		private DateTime _dateEnd;
		private string _feed;
		private string _logFileExtension;
		private string _logFileFieldDelimiter;
		private string _logFileName;
		private string _logFilePath;
		private string _logFilePrefix;
		private IUPSLogger _logger;
		private string _logType;

		private int _eventCountUPS;
		private int _eventCountLogged;
		private int _eventCountExamined;

		/// <summary>
		/// True between a power-off and the 1150 that closes it; _powerOffDateTime holds when that
		/// outage began.
		/// </summary>
		private bool _waitingOnPowerRestore;
		private DateTime _powerOffDateTime;

		/// <summary>
		/// The log type ("resource" or "detail") picks the logger when the first event is logged.
		/// </summary>
		public EventEntryHandlerUPS(string logType)
		{
			_logType = logType;
		}

		public DateTime DateStart
		{
			set										{			_dateStart = value;												}
			get										{ return	_dateStart;														}
		}

		public DateTime DateEnd
		{
			set										{			_dateEnd = value;												}
			get										{ return	_dateEnd;														}
		}

		public string Feed
		{
			set										{			_feed = value;													}
			get										{ return	_feed;															}
		}

		public string LogFileFieldDelimiter
		{
			set										{			_logFileFieldDelimiter = value;									}
			get										{ return	_logFileFieldDelimiter;											}
		}

		public string LogFileName
		{
			set										{			_logFileName = value;											}
			get										{ return	_logFileName;													}
		}

		public string LogFilePrefix
		{
			set										{			_logFilePrefix = value;											}
			get										{ return	_logFilePrefix;													}
		}

		public string LogFilePath
		{
			set										{			_logFilePath = value;											}
			get										{ return	_logFilePath;													}
		}

		public string LogFileExtension
		{
			set										{			_logFileExtension = value;										}
			get										{ return	_logFileExtension;												}
		}

		public string LogType
		{
			set										{			_logType = value;												}
			get										{ return	_logType;														}
		}

		/// <summary>
		/// Returns true for any UPS event with one of the four IDs inside the date range, even when
		/// it changes no state, and false otherwise. Only a completed outage returns the logger's
		/// WriteEvent result.
		/// </summary>
		public bool ProcessEventEntry(EventLogItem eventItem)
		{
			_eventCountExamined++;
			if (eventItem.Source != null)
			{
				if (eventItem.Source.ToLower().Equals("ups"))
				{
					if (eventItem.EventID == 1150 || eventItem.EventID == 1100 || eventItem.EventID == 1161 || eventItem.EventID == 1163)
					{
						_eventCountUPS++;
						if (eventItem.TimeGenerated.CompareTo(_dateStart) >= 0)
						{
							if (eventItem.TimeGenerated.CompareTo(_dateEnd) <= 0)
							{
								// Example in time order: 1161 at 10:00 starts an outage, 1163 at
								// 10:05 is ignored because one is already open, and 1150 at 10:20
								// logs 10:00 to 10:20 and clears the flag. A 1150 with no open
								// outage logs nothing.
								if (eventItem.EventID == 1150)
								{
									if (_waitingOnPowerRestore)
									{
										_waitingOnPowerRestore = false;

										if (_logger == null)
										{
											if (_logType == "detail")
											{
												// Asking for "detail" fails only when the first
												// outage is about to be logged, not when the handler
												// is built.
												throw new System.ArgumentException("Detail log type is not implemented.");
											}
											else if (_logType == "resource")
											{
												_logger = new UPSLoggerResource();
											}
											else
											{
												throw new System.ArgumentException("log type '" + _logType + "' is not a valid log type.", "LogType");
											}
											if (_logger != null)
											{
												_logger.LogFileExtension	= _logFileExtension;
												_logger.LogFilePath			= _logFilePath;
												_logger.LogFilePrefix		= _logFilePrefix;
												_logger.LogFileName			= _logFileName;
											}
										}
										// Counts completed outages, not UPS entries, so
										// ResultsMessage reports pairs logged.
										_eventCountLogged++;
										if (_logger != null)
										{
											return _logger.WriteEvent(_feed, _powerOffDateTime, eventItem.TimeGenerated);
										}
									}
								}
								else if (eventItem.EventID == 1161 || eventItem.EventID == 1163 || eventItem.EventID == 1100) // Power off
								{
									// Only the first power-off keeps its time, so the outage is
									// measured from its earliest event.
									if (!_waitingOnPowerRestore)
									{
										_waitingOnPowerRestore	= true;
										_powerOffDateTime		= eventItem.TimeGenerated;
									}
								}
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// With UPS entries but no completed outage the message ends with a plain "."; otherwise it
		/// adds how many outages were logged.
		/// </summary>
		public string ResultsMessage
		{
			get
			{
				string resultsMessage;
				resultsMessage = "Found " + _eventCountUPS.ToString() + " UPS entries";
				if (_eventCountUPS > 0)
				{
					if (_eventCountLogged <= 0)
					{
						resultsMessage += ".";
					}
					else
					{
						resultsMessage += "; " + _eventCountLogged.ToString() + " met date range criteria and were logged.";
					}
				}
				else
				{
					resultsMessage += ".";
				}
				return resultsMessage;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the logger only when called through Dispose, not from the finalizer.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_logger != null)
				{
					_logger.Dispose();
				}
			}
		}

		~EventEntryHandlerUPS()
		{
			Dispose(false);
		}

		#endregion
	}

}

namespace SelveDex.EventLogItems
{
	/// <summary>
	/// A typed list of EventLogItem on CollectionBase; Add goes through List, while the sorts act
	/// directly on InnerList.
	/// </summary>
	internal class EventLogItemList : CollectionBase
	{
		public void Add(EventLogItem EventItem)
		{
			List.Add(EventItem);
		}

		public EventLogItem Item(int Index)
		{
			// The cast throws if the stored object is not an EventLogItem; an index out of range
			// throws as usual.
			return (EventLogItem)List[Index];
		}

		/// <summary>
		/// Sorts oldest first, the order the UPS handler needs to pair power-off and restore
		/// events.
		/// </summary>
		public void OrderByDate()
		{
			InnerList.Sort(new ComparerDateAscending());
		}

		public void OrderByReverseDate()
		{
			InnerList.Sort(new ComparerDateDescending());
		}

		#region Comparers

		private sealed class ComparerDateAscending : IComparer
		{
			/// <summary>
			/// Ties on time are broken by event ID with the higher ID first, so at equal times 1150
			/// sorts before 1100.
			/// </summary>
			int IComparer.Compare(Object first, Object second)
			{
				try
				{
					EventLogItem firstEventLogItem
						= first as EventLogItem;
					EventLogItem secondEventLogItem
						= second as EventLogItem;
					int dateCompare = firstEventLogItem.TimeGenerated.CompareTo(secondEventLogItem.TimeGenerated);
					if (dateCompare == 0)
					{
						if (firstEventLogItem.EventID < secondEventLogItem.EventID)
						{
							return 1;
						}
						return (firstEventLogItem.EventID > secondEventLogItem.EventID ? -1 : 0);
					}
					return dateCompare;
				}
				catch
				{
					// Any exception, such as a null or non-EventLogItem argument making the field
					// access fail, is reported as first sorting before second.
					return -1;
				}
			}
		}

		private sealed class ComparerDateDescending : IComparer
		{
			/// <summary>
			/// Sorts newest first; at equal times the lower event ID comes first, the reverse of
			/// the ascending comparer.
			/// </summary>
			int IComparer.Compare(Object first, Object second)
			{
				try
				{
					EventLogItem firstEventLogItem
						= first as EventLogItem;
					EventLogItem secondEventLogItem
						= second as EventLogItem;
					int dateCompare = secondEventLogItem.TimeGenerated.CompareTo(firstEventLogItem.TimeGenerated);
					if (dateCompare == 0)
					{
						if (firstEventLogItem.EventID < secondEventLogItem.EventID)
						{
							return -1;
						}
						return (firstEventLogItem.EventID > secondEventLogItem.EventID ? 1 : 0);
					}
					return dateCompare;
				}
				catch
				{
					// Any exception here is reported as first sorting after second.
					return 1;
				}
			}
		}

		#endregion

	}
}
