/*
 * Reads a live event log through System.Diagnostics.EventLog, on this machine or a named one, and
 * copies each entry into an EventLogItem. Like the file reader, it reads on the first Entries
 * access and caches the sorted list. Progress is reported after each entry against the
 * collection's count.
 */
using System;
using System.Diagnostics;
using SelveDex.EventLogItems;

namespace SelveDex.EventLogReaders
{
    /// <summary>
    /// This class reads using the .NET event log class.
    /// </summary>
    internal sealed class EventLogReaderServer : IEventLogReader
    {
        #region Private Members
        /// <summary>
        /// Null means the log has not been read yet; a failure resets it to null so the next access
        /// retries.
        /// </summary>
        private EventLogItemList _logEntries = null;
        private string _machineName = null;
        private string _sourceName = null;
        private event EventLogReadProgressDelegate _evtReadProgress = null;
        #endregion
        #region IEventLogReader Implementations

        /// <summary>
        /// Reads every entry through System.Diagnostics.EventLog, then sorts by date. A failure part
        /// way through drops the partial list, so Entries reads the log again.
        /// </summary>
        private void PopulateEntries()
        {
            this._logEntries = new EventLogItemList();

            /* The native event log class reader. */
            try
            {
                EventLog logManager = new EventLog();

                // An unset machine name reads this machine's log.
                logManager.MachineName = _machineName == null ? "." : _machineName;
                logManager.Log = _sourceName;

                EventLogItem evtEntry;

                /* Start reading. */
                EventLogEntryCollection evtCollection = logManager.Entries;

                foreach (EventLogEntry logEntry in evtCollection)
                {
                    try
                    {
                        evtEntry = new EventLogItem();

                        /* This occasionally errors why reading for certain events.
                           Since this isn't a bug fix but issues with generation, 
                           we will just fail silently. */
                        try
                        {
                            evtEntry.Category = logEntry.Category;
                        }
                        catch
                        { }

                        evtEntry.CategoryNumber = logEntry.CategoryNumber;
                        // Keeps only the low 16 bits of the ID, the same rule the file reader
                        // applies to raw records.
                        evtEntry.EventID = ((logEntry.EventID & 0xffff));
                        evtEntry.MachineName = logEntry.MachineName;
                        evtEntry.ReplacementStrings = logEntry.ReplacementStrings;
                        evtEntry.Source = logEntry.Source;
                        evtEntry.TimeGenerated = logEntry.TimeGenerated;
                        evtEntry.TimeWritten = logEntry.TimeWritten;
                        // Unlike the file reader, this reader also fills UserName.
                        evtEntry.UserName = logEntry.UserName;

                        this._logEntries.Add(evtEntry);

                        // The total is the collection's count, so the second number stays fixed
                        // while the first rises by one per entry.
                        if (_evtReadProgress != null)
                            _evtReadProgress((uint)_logEntries.Count, (uint)evtCollection.Count);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                logManager.Dispose();

                this._logEntries.OrderByDate();
            }
            catch (Exception ex)
            {
                this._logEntries = null;
                throw ex;
            }
        }

        /// <summary>
        /// Buffer size has no meaning for this reader: reads always return 0 and writes are
        /// ignored.
        /// </summary>
        public uint BufferSize
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }

        /// <summary>
        /// First access reads and sorts the whole log; later ones return the cached list.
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
        /// Name of the log to open on the target machine; it is read only on the first Entries
        /// access.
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
