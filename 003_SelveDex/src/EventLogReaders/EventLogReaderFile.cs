/*
 * Reads a saved event log file through the Win32 backup event log functions and turns each raw
 * record into an EventLogItem. Nothing is read until Entries is first accessed. PopulateEntries
 * then opens the log and calls ReadEventLog sequentially forwards into an unmanaged buffer. It
 * walks the one or more records each read returns and sorts the finished list by date. The buffer
 * starts at BufferSize bytes and is swapped for a larger one whenever a record does not fit, and
 * progress is reported after every record against the log's total record count.
 */
using System;
using System.Runtime.InteropServices;
using SelveDex.EventLogItems;

namespace SelveDex.EventLogReaders
{
    /// <summary>
    /// This class reads using the old API rather than using the new C# event log class.
    /// The reason for this is that the new C# method does not work on older archived  
    /// logs.
    /// </summary>
    internal sealed class EventLogReaderFile : IEventLogReader
    {
        #region Private Members

        private EventLogItemList _logEntries = null;
        private string _machineName = null;
        private string _sourceName = null;
        private event EventLogReadProgressDelegate _evtReadProgress = null;
        /// <summary>
        /// Initial read buffer size in bytes; a read that needs more grows a local copy, so this
        /// value itself never changes during reading.
        /// </summary>
        private uint _bufferSize = 4096;  //Default buffer size is 4K
        /// <summary>
        /// Starting point that record timestamps, counted in seconds, are added to.
        /// </summary>
        private readonly static System.DateTime EventDateOrigin = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);

        #endregion

        /// <summary>
        /// Reads a null terminated ANSI string that must end before the given limit.
        /// </summary>
        private static string ReadAnsiString(IntPtr ptr, long limit, out uint bytesUsed)
        {
            // Scans byte by byte for a zero or the limit, whichever comes first. For the bytes
            // 'A','B',0 the count ends at 2, the result is "AB" and bytesUsed is 3. A string cut
            // off by the limit still reports one extra byte, and a pointer already at the limit
            // yields an empty string.
            int count = 0;

            while (ptr.ToInt64() + count < limit && Marshal.ReadByte(ptr, count) != 0)
            {
                count++;
            }

            bytesUsed = (uint)count + 1;  /* Includes the terminator. */
            return Marshal.PtrToStringAnsi(ptr, count);
        }
        #region IEventLogReader Implementations

        private void PopulateEntries()
        {
            /* The total number of events to read. */
            uint totalEvents = 0;

            if (this._logEntries != null)
                this._logEntries.Clear();

            // Without a file name there is nothing to open; the list stays null, so Entries tries
            // again on its next access.
            if (this._sourceName == null)
            {
                return;
            }

            string machine = this._machineName;

            // A bare name such as "server1" becomes "\\server1"; null or empty is passed through
            // unchanged.
            if (machine != null && machine.Length > 0 && !machine.StartsWith(@"\\"))
            {
                machine = @"\\" + machine;
            }

            IntPtr logHandle = 
                Win32API.OpenBackupEventLog(machine, this._sourceName);

            // A file that cannot be opened also leaves the list null rather than throwing.
            if (logHandle == IntPtr.Zero)
            {
                return;
            }

            /* Get total number of events. */
            Win32API.GetNumberOfEventLogRecords(logHandle, ref totalEvents);

            // totalEvents is used only as the total in progress reports.
            _logEntries = new EventLogItemList();

            // The buffer is unmanaged CoTaskMem, so it must be freed explicitly, which the finally
            // block does; readBufferSize tracks the size of whichever buffer is current.
            IntPtr buffer = Marshal.AllocCoTaskMem((int)this._bufferSize);
            uint readBufferSize = this._bufferSize;

            if (buffer == IntPtr.Zero)
            {
                throw new OutOfMemoryException(
                    "Unable to allocate read buffer of " + 
                    this._bufferSize + 
                    " bytes.");
            }

            try
            {
                uint bytesRead = 0, minBytesNeeded = 0;

                // The loop runs until a read fails with ERROR_HANDLE_EOF; other failures either
                // grow the buffer and retry or throw.
                while (Marshal.GetLastWin32Error() != Win32API.ERROR_HANDLE_EOF)
                {
                    int readResult = Win32API.ReadEventLog(
                                        logHandle,
                                        Win32API.EVENTLOG_SEQUENTIAL_READ | Win32API.EVENTLOG_FORWARDS_READ,
                                        0,
                                        buffer,
                                        readBufferSize,
                                        ref bytesRead,
                                        ref minBytesNeeded);
                    /* Read zero bytes indicates we got the last entry or 
                       didn't read anything this time around. */
                    if (readResult == 0)
                    {
                        int lastError = Marshal.GetLastWin32Error();

                        // Any other error ends the read.
                        if (lastError == Win32API.ERROR_HANDLE_EOF)
                        {
                            /* No more entries. */
                        }
                        else if (lastError == Win32API.ERROR_INSUFFICIENT_BUFFER)
                        {
                            /* Allocate a larger buffer. */
                            Marshal.FreeCoTaskMem(buffer);

                            // The old buffer is freed first and one of exactly minBytesNeeded
                            // bytes takes its place; readBufferSize must follow so the retried
                            // read is told the new size.
                            buffer = Marshal.AllocCoTaskMem((int)minBytesNeeded);
                            readBufferSize = minBytesNeeded;
                        }
                        else
                        {
                            // Any other error aborts the whole read; the finally block still frees
                            // the buffer and closes the handle.
                            throw new Exception("There was a problem reading the event log file " + this._sourceName + ", error #" + lastError + ": " + Win32API.Win32MessageFromRC(lastError));
                        }
                    }
            
                    else
                    {
                        /* Iterate through the buffer. */
                        EventLogItem logEntry = null;
                        IntPtr ptrBuff = buffer;
                        // One read may return several records packed back to back; addresses are
                        // compared as 64-bit values.
                        long buffEnd = buffer.ToInt64() + bytesRead;
                        // Size of the fixed record header; each record's source name starts right
                        // after it.
                        uint headerSize = (uint)Marshal.SizeOf(typeof(Win32API.EVENTLOGRECORD));

                        while (ptrBuff.ToInt64() < buffEnd)  //Compare to see if we are too far
                        {
                            // Fewer bytes left than a header means no complete record remains in
                            // this buffer.
                            if (buffEnd - ptrBuff.ToInt64() < headerSize)
                            {
                                break;
                            }

                            logEntry = new EventLogItem();

                            Win32API.EVENTLOGRECORD logRecord = (Win32API.EVENTLOGRECORD)
                                Marshal.PtrToStructure(
                                    ptrBuff, 
                                    typeof(Win32API.EVENTLOGRECORD));

                            uint recordLength = logRecord.length;

                            // A length shorter than a header, or one running past the data read,
                            // is rejected; this also keeps a zero length from stalling the walk on
                            // the same record.
                            if (recordLength < headerSize || recordLength > buffEnd - ptrBuff.ToInt64())
                            {
                                break;
                            }

                            // Every string read for this record is bounded by recordEnd, and the
                            // next record starts there.
                            long recordEnd = ptrBuff.ToInt64() + recordLength;
                            uint bytesUsed;

                            // Category text is not resolved from the raw record; only the number
                            // is kept.
                            logEntry.Category = "**not implemented**";
                            logEntry.CategoryNumber = (short)logRecord.eventCategory;
                            // Only the low 16 bits are kept, so 0x80001234 becomes 0x1234, the
                            // same rule the server reader applies.
                            logEntry.EventID = (int)(logRecord.eventId & 0xffff);
                            // Record times are seconds since 1970-01-01 UTC, given in local time;
                            // 86400 gives 1970-01-02 00:00 UTC.
                            logEntry.TimeGenerated = (EventDateOrigin + new System.TimeSpan(logRecord.timeGenerated * System.TimeSpan.TicksPerSecond)).ToLocalTime();
                            logEntry.TimeWritten = (EventDateOrigin + new System.TimeSpan(logRecord.timeWritten * System.TimeSpan.TicksPerSecond)).ToLocalTime();
                            /* Next is sources name. */
                            IntPtr ptrSource = new IntPtr(ptrBuff.ToInt64() + 
                                               Marshal.SizeOf(logRecord));

                            // Source and machine name sit back to back after the header, so the
                            // machine pointer is the source pointer plus the bytes the source
                            // used, terminator included.
                            logEntry.Source = ReadAnsiString(ptrSource, recordEnd, out bytesUsed);
                            /* Get machine name. */
                            IntPtr ptrMachine = new IntPtr(ptrSource.ToInt64() + 
                                                bytesUsed);

                            logEntry.MachineName = ReadAnsiString(ptrMachine, recordEnd, out bytesUsed);
                            /* Read and iterate replacement strings. */
                            string[] replacementStrings = new string[logRecord.numStrings];
                            IntPtr ptrStrings;

                            // Replacement strings start at stringOffset from the record's start;
                            // an offset past the record points at recordEnd, so every string comes
                            // back empty instead of being read from outside the record.
                            if (logRecord.stringOffset <= recordLength)
                            {
                                ptrStrings = new IntPtr(ptrBuff.ToInt64() + logRecord.stringOffset);
                            }
                            else
                            {
                                ptrStrings = new IntPtr(recordEnd);
                            }

                            for (int x = 0; x < logRecord.numStrings; x++)
                            {
                                replacementStrings[x] = ReadAnsiString(ptrStrings, recordEnd, out bytesUsed);

                                // The pointer only advances while it is inside the record; once it
                                // reaches recordEnd, the remaining strings read as empty.
                                if (ptrStrings.ToInt64() < recordEnd)
                                {
                                    ptrStrings = new IntPtr(ptrStrings.ToInt64() + 
                                                  bytesUsed);
                                }
                            }

                            logEntry.ReplacementStrings = replacementStrings;

                            this._logEntries.Add(logEntry);

                            /* Move to next entry. */
                            ptrBuff = new IntPtr(recordEnd);

                            /* Notify progress. */
                            if (_evtReadProgress != null)
                            {
                                // Reports the records collected so far against the log's total
                                // count, once per record.
                                _evtReadProgress((uint)_logEntries.Count, totalEvents);
                            }
                        }
                    }
                }

                // Sorting happens once, after the last read, so handlers get entries by date
                // rather than in file order.
                this._logEntries.OrderByDate();
            }
  
            finally
            {
                /* Cleanup free memory. */
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(buffer);
                }

                /* Cleanup the log handle. */
                if (logHandle != IntPtr.Zero)
                {
                    // The handle is closed on every path after a successful open, including thrown
                    // errors.
                    Win32API.CloseEventLog(logHandle);
                }
            }
        }

        /// <summary>
        /// Setting this after Entries has been read has no effect, since the log is read only once.
        /// </summary>
        public uint BufferSize
        {
            get
            {
                return this._bufferSize;
            }

            set
            {
                this._bufferSize = value;
            }
        }

        /// <summary>
        /// Reads the log on first access and caches it, so later calls return the same list; if the
        /// open failed, the list is still null and the next access tries again.
        /// </summary>
        public EventLogItemList Entries
        {
            get
            {
                if (this._logEntries == null)
                    PopulateEntries();

                return this._logEntries;
            }
        }
        /// <summary>
        /// Optional server name; null or empty opens the file on this machine.
        /// </summary>
        public string MachineName
        {
            get
            {
                return this._machineName;
            }

            set
            {
                this._machineName = value;
            }
        }

        /// <summary>
        /// Called after each record is parsed, with the count so far and the log's total.
        /// </summary>
        public EventLogReadProgressDelegate ReadProgress
        {
            get
            {
                return this._evtReadProgress;
            }

            set
            {
                this._evtReadProgress = value;
            }
        }


        /// <summary>
        /// Path of the saved log file passed to OpenBackupEventLog; null stops the read before
        /// anything is opened.
        /// </summary>
        public string SourceName
        {
            get
            {
                return this._sourceName;
            }

            set
            {
                this._sourceName = value;
            }
        }

        #endregion
    }
}
