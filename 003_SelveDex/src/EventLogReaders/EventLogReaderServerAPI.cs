using System;
using System.Linq;
using System.Runtime.InteropServices;
using SelveDex.EventLogItems;

namespace SelveDex.EventLogReaders
{
    /// <summary>
    /// Reads a classic event log through the Win32 ReadEventLog API. Entries are loaded lazily on
    /// the first Entries access and cached until the next PopulateEntries call.
    /// </summary>
    internal sealed class EventLogReaderServerAPI : IEventLogReader
    {
        private EventLogItemList _logEntries = null;
        private string _machineName = null;
        private string _sourceName = null;
        private event EventLogReadProgressDelegate _evtReadProgress = null;

        // this is the origin date for .NET's DateTime class... it is used to compute the local 
        // date/time of an event in a Win32 event, which gives us the time in seconds since 1970
        private static DateTime EventDateOrigin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // need to have one of these hanging out for the API calls
        private uint _bufferSize = BUFFERSIZE_INITIAL;

        // probably chunk some amount of memory at a time...
        private const uint BUFFERSIZE_INITIAL = 256;

        // not sure how much we should bump the buffer size each time, this is a wild stab
        private const uint BUFFERSIZE_GROWTH_INCREMENT = 64;

        public EventLogReaderServerAPI()
        {

        }
        /// <summary>
        /// Replaces the cached list with every record of the log, read forward from the oldest, and
        /// sorts it by date. It opens and closes its own log handle on every call, and the finally
        /// block frees the native buffer even when reading throws.
        /// </summary>
        private void PopulateEntries()
        {
            // The old list is cleared before the checks below, so a failed call still leaves
            // earlier results emptied.
            if (_logEntries != null)
            {
                _logEntries.Clear();
            }

            if (_sourceName == null)
            {
                throw new Exception("Source name not specified.");
            }

            // A null or empty machine name is passed through unchanged, and OpenEventLog then
            // targets the local computer.
            string uncMachineName = _machineName;

            // handle UNC format machine name, '\\MACHINE'
            if (uncMachineName != null && uncMachineName.Length > 0 && !uncMachineName.StartsWith(@"\\"))
            {
                // For example, "SERVER1" becomes "\\SERVER1", and a name already starting with two
                // backslashes is kept as is.
                uncMachineName = @"\\" + uncMachineName;
            }

            // get handle to event log file
            // lpSourceName is case sensitive
            // lpSourceName can be 'Application', 'Security' or 'System'
            IntPtr elfHandle = Win32API.OpenEventLog(uncMachineName, _sourceName);

            // SetLastError on the import makes GetLastWin32Error return the code from
            // OpenEventLog, not from some later call.
            if (elfHandle == IntPtr.Zero)
            {
                throw new Exception("Unable to open '" + _sourceName + "' log on " + uncMachineName + ": " + Win32API.Win32MessageFromRC(Marshal.GetLastWin32Error()));
            }

            // A new list is created here rather than reusing the cleared one. A caller holding the
            // old list sees it emptied, not refilled.
            _logEntries = new EventLogItemList();

            // allocate initial buffer space to read into
            IntPtr readBuffer = Marshal.AllocCoTaskMem((int)_bufferSize);

            if (readBuffer == IntPtr.Zero)
            {
                // can't allocate memory for reading the event log, bai bai
                throw new OutOfMemoryException("Unable to allocate read buffer of " + _bufferSize.ToString() + " bytes.");
            }

            // cache the initial buffer size
            uint initialBufferSize = _bufferSize;

            // The buffer may be replaced many times in the loop, so readBuffer must always hold
            // the current block for the finally block to free.
            try
            {
                uint numBytesRead = 0;
                uint minNumBytesToRead = 0;
                uint totalNumberOfRecords = 0;

                int readEventLogRc = 0;

                // get total number of records for progress reporting
                Win32API.GetNumberOfEventLogRecords(elfHandle, ref totalNumberOfRecords);

                // keep reading until we are done
                // done is accomplished by hitting a ERROR_HANDLE_EOF error (38)
                while (readEventLogRc != Win32API.ERROR_NO_MORE_RECORDS)
                {
                    // Both counters are reset before each read, so a failed read is never
                    // processed using byte counts left from the previous pass.
                    numBytesRead = 0;
                    minNumBytesToRead = 0;

                    readEventLogRc = Win32API.ReadEventLog(
                        elfHandle,
                        Win32API.EVENTLOG_SEQUENTIAL_READ | Win32API.EVENTLOG_FORWARDS_READ,
                        0,
                        readBuffer,
                        _bufferSize,
                        ref numBytesRead,
                        ref minNumBytesToRead);

                    // Zero means failure. The loop ends only when the error is
                    // ERROR_NO_MORE_RECORDS, and any code not handled below throws.
                    if (readEventLogRc == 0)
                    {
                        readEventLogRc = Marshal.GetLastWin32Error();

                        switch (readEventLogRc)
                        {
                            // continue goes back to the while test, which now sees
                            // ERROR_NO_MORE_RECORDS and exits.
                            case Win32API.ERROR_NO_MORE_RECORDS:
                                // we are done
                                continue;
                            // The buffer grows in 64-byte steps until it covers the needed size.
                            // For example, a 256-byte buffer and a 300-byte need give 320 bytes.
                            // The same record is then read again.
                            case Win32API.ERROR_INSUFFICIENT_BUFFER:
                                // allocate more space if there is an insufficient buffer, then retry
                                while (_bufferSize < minNumBytesToRead)
                                {
                                    _bufferSize += BUFFERSIZE_GROWTH_INCREMENT;
                                }

                                if (readBuffer != IntPtr.Zero)
                                {
                                    Marshal.FreeCoTaskMem(readBuffer);
                                }

                                // The new block is not checked for IntPtr.Zero the way the first
                                // allocation is.
                                readBuffer = Marshal.AllocCoTaskMem((int)_bufferSize);
                                break;
                            default:
                                throw new Exception("There was a problem reading the event log on " + uncMachineName + ", error #" + readEventLogRc + ": " + Win32API.Win32MessageFromRC(readEventLogRc));
                        }

                        continue;
                    }

                    // A single ReadEventLog call may return several whole records back to back.
                    // The walk below steps from record to record using each record's length field.
                    EventLogItem logEntry = null;

                    int stringIndex;
                    //walk through Event Log Records... numBytesRead contains the total number of bytes of data returned

                    for (IntPtr readBufferPosition = readBuffer; readBufferPosition.ToInt64() < (readBuffer + (int)numBytesRead).ToInt64(); )
                    {
                        // this is the new record
                        logEntry = new EventLogItem();

                        //read the first chunk of structured info into the variable    
                        Win32API.EVENTLOGRECORD readBufferMap = (Win32API.EVENTLOGRECORD)Marshal.PtrToStructure(readBufferPosition, typeof(Win32API.EVENTLOGRECORD));
                        //the eventCategory is actually a number code, referring to an applicaiton provided string table, this needs to get covered
                        logEntry.Category = "**not implemented**";
                        // The category is kept as a number only. No category name is looked up.
                        logEntry.CategoryNumber = (short)readBufferMap.eventCategory;

                        //eventID is a 32 bit variable where Win32 applications store lots of info... the format depends on the source provider
                        //we cast it into a 16 bit value and ignore the first 2 bytes
                        logEntry.EventID = (int)readBufferMap.eventId & 0xFFFF;

                        //dates/times are stored in seconds since 1970, need to do the mutliplication to convert them into 100 nanosecond ticks for the DateTime type
                        logEntry.TimeGenerated = EventDateOrigin.Add(new TimeSpan(readBufferMap.timeGenerated * TimeSpan.TicksPerSecond)).ToLocalTime();
                        // The seconds-since-1970 values count from midnight UTC and are given in
                        // local time. For example, 86400 gives 2 January 1970 00:00 UTC.
                        logEntry.TimeWritten = EventDateOrigin.Add(new TimeSpan(readBufferMap.timeWritten * TimeSpan.TicksPerSecond)).ToLocalTime();

                        //the record continues with a string containing the source name in 1 byte characters
                        IntPtr stringPosition = readBufferPosition + Marshal.SizeOf(readBufferMap);
                        logEntry.Source = Marshal.PtrToStringAnsi(stringPosition);
                        // The length plus one skips past the terminating null byte. This counts
                        // bytes only while each character is one byte in the ANSI code page.
                        stringPosition += logEntry.Source.Length + 1;

                        //followed by the machine name
                        logEntry.MachineName = Marshal.PtrToStringAnsi(stringPosition);

                        //is there info from the source application, all packaged in a single string?
                        //slurp this into an array of strings, so the app can decide what do do with it
                        string[] strarray = new string[readBufferMap.numStrings];
                        // The insertion strings are reached through stringOffset, counted from the
                        // start of the record, not from the end of the machine name.
                        stringPosition = readBufferPosition + (int)readBufferMap.stringOffset;

                        for (stringIndex = 0; stringIndex < readBufferMap.numStrings; stringIndex++)
                        {
                            strarray[stringIndex] = Marshal.PtrToStringAnsi(stringPosition);
                            stringPosition += strarray[stringIndex].Length + 1;
                        }
                        // A record with numStrings of zero gets an empty array, not null.
                        logEntry.ReplacementStrings = strarray;

                        // At this point the record has been fully decoded. It is added before the
                        // cursor moves to the next record.
                        _logEntries.Add(logEntry);

                        //move on by the length of the log record we just read... stored in the 32 bit length attribute at the front of the record structure
                        readBufferPosition += (int)readBufferMap.length;
                    }

                    // resize the buffer back
                    if (_bufferSize != initialBufferSize)
                    {
                        // After a grown buffer has been used, it shrinks back to the starting
                        // size. The next large record makes it grow again.
                        _bufferSize = initialBufferSize;

                        if (readBuffer != IntPtr.Zero)
                        {
                            Marshal.FreeCoTaskMem(readBuffer);
                        }

                        readBuffer = Marshal.AllocCoTaskMem((int)_bufferSize);
                    }

                    if (_evtReadProgress != null)
                    {
                        // Progress is reported once per read call, not once per record. Both
                        // counts are cumulative totals.
                        _evtReadProgress((uint)_logEntries.Count, totalNumberOfRecords);
                    }
                }

                // sort the entries
                _logEntries.OrderByDate();
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line.
                throw ex;
            }
            finally
            {
                // clean up the read buffer
                if (readBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(readBuffer);
                }

                // close the event log
                if (elfHandle != IntPtr.Zero)
                {
                    Win32API.CloseEventLog(elfHandle);
                }
            }            
        }

		#region IEventLogReader Members

        #region Properties

        /// <summary>
        /// Changing this only affects the next PopulateEntries, which uses it as the starting size.
        /// </summary>
        public uint BufferSize
        {
            get
            {
                return _bufferSize;
            }
            set
            {
                _bufferSize = value;
            }
        }
        /// <summary>
        /// The first access reads the whole log and may throw. Later accesses return the cached
        /// list, even after MachineName or SourceName has changed.
        /// </summary>
        public EventLogItemList Entries
        {
            get
            {
                if (_logEntries == null)
                {
                    PopulateEntries();
                }

                return _logEntries;
            }
        }

        public string MachineName
        {
            get
            {
                return _machineName;
            }
            set
            {
                _machineName = value;
            }
        }

        /// <summary>
        /// Called as (records read so far, total record count). The total comes from
        /// GetNumberOfEventLogRecords and stays 0 if that call fails.
        /// </summary>
        public EventLogReadProgressDelegate ReadProgress
        {
            get
            {
                return _evtReadProgress;
            }
            set
            {
                _evtReadProgress = value;
            }
        }

        /// <summary>
        /// Must be set before Entries is read, or PopulateEntries throws.
        /// </summary>
        public string SourceName
        {
            get
            {
                return _sourceName;
            }
            set
            {
                _sourceName = value;
            }
        }

        #endregion
        #endregion
    }
}
