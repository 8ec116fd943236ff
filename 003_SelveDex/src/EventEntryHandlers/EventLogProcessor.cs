/*
 * Drives one pass over an event log. It picks a reader from the parameters' log type and gives the
 * date window to every registered handler. It then feeds each entry that is read to each handler
 * in the order they were added. Handlers must be added with AddLogHandler before a run, and after
 * the last entry each handler is disposed so it can finish its accumulated work. The count of
 * entries read is kept in a field that ResultsMessage combines with each handler's own summary,
 * and progress goes to an optional caller delegate only for server reads.
 */
using System;
using System.Collections;
using System.Text;
using SelveDex.EventLogReaders;
using SelveDex.EventLogItems;

namespace SelveDex.EventEntryHandlers
{
    internal class EventLogProcessor
    {
        /// <summary>
        /// Handlers in the order they were added; entries are delivered to them, and their results
        /// listed, in this order.
        /// </summary>
        private ArrayList _entryHandlerList = new ArrayList();
        /// <summary>
        /// Count of entries from the most recent run; it is reset at the start of each ProcessLog
        /// call, so ResultsMessage describes only the last run.
        /// </summary>
        private uint _eventsRead = 0;
        private EventLogProcessorProgressDelegate _evtProcessReadProgress = null;

        public void AddLogHandler(IEventEntryHandler entryHandler)
        {
            _entryHandlerList.Add(entryHandler);
        }

        /// <summary>
        /// Forces the file log type, overwriting whatever the caller set, then runs; SourceName is
        /// the saved log file the reader opens.
        /// </summary>
        public void ProcessLogFromFile(EventLogProcessParameters processParameters)
        {
            processParameters.EventLogType = EVENTLOGTYPE.File;
            ProcessLog(processParameters);
        }

        public void ProcessLogFromServer(EventLogProcessParameters processParameters)
        {
            string machineName;

            if (processParameters.SourceName.StartsWith(@"\\"))
            {
                machineName = processParameters.SourceName.Substring(2, processParameters.SourceName.Length - 2);
            }
            else
            {
                machineName = processParameters.SourceName;
            }

            // Forces the server log type; in ProcessLog, SourceName becomes the reader's machine
            // name and LogName picks the log on that machine.
            processParameters.EventLogType = EVENTLOGTYPE.Server;
            ProcessLog(processParameters);
        }

        /// <summary>
        /// Bridges reader progress to the caller; the delegate field is read on each call, so
        /// setting ProcessReadProgress during a run takes effect on the next record.
        /// </summary>
        private void EventLogReadProgressCallback(uint recordsRead, uint totalRecordCount)
        {
            if (_evtProcessReadProgress != null)
            {
                _evtProcessReadProgress(recordsRead, totalRecordCount);
            }
        }

        private void ProcessLog(EventLogProcessParameters processParameter)
        {
            IEventLogReader logReader = null;

            _eventsRead = 0;

            try
            {
                if (processParameter.EventLogType == EVENTLOGTYPE.File)
                {
                    logReader = new EventLogReaderFile();
                    logReader.SourceName = processParameter.SourceName;
                }
                else if (processParameter.EventLogType == EVENTLOGTYPE.Server)
                {
                    /* The server API reader is going to be more more error prone 
                       dealing with a log that is being actively written while we read.
                       Thus, the already read Win32 API is the better method.  
                       However, maintaining all the code might be noisy for folks.
                       May want to provide an option to the user to use and older API 
                       if the log that they are reading will be locked. */
                    logReader = new EventLogReaderServerAPI();
                    // Only this branch applies ReaderBufferSize; the file reader keeps its own
                    // default.
                    logReader.BufferSize = processParameter.ReaderBufferSize;

                    logReader.MachineName = processParameter.SourceName;
                    logReader.SourceName = processParameter.LogName;

                    /* Only add progress for remote portions */
                    logReader.ReadProgress += new EventLogReadProgressDelegate(EventLogReadProgressCallback);
                }
                else
                {
                    // An Undefined type ends the run with no handler touched and the count left at
                    // zero.
                    return;
                }

                // Every handler gets the same date window before the first entry is delivered.
                foreach (IEventEntryHandler entryHandler in _entryHandlerList)
                {
                    entryHandler.DateStart = processParameter.DateStart;
                    entryHandler.DateEnd = processParameter.DateEnd;
                }
                
                // For the file reader, this first access to Entries opens and reads the whole log,
                // so a read error thrown here passes to the outer catch and the handlers are not
                // disposed.
                foreach (EventLogItem logEntry in logReader.Entries)
                {
                    _eventsRead++;

                    foreach (IEventEntryHandler entryHandler in _entryHandlerList)
                    {
                        // A handler that throws on one entry only prints a warning; the remaining
                        // handlers still get that entry and the loop moves on to the next.
                        try
                        {
                            entryHandler.ProcessEventEntry(logEntry);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Warning: {0}", ex.Message);
                            Console.WriteLine();
                        }
                    }
                }

                foreach (IEventEntryHandler entryHandler in _entryHandlerList)
                {
                    /*  Dispose should be called for any accumulated 
                        cleanup or processing. */
                    entryHandler.Dispose();  
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                logReader = null;
            }
        }
        
        /// <summary>
        /// Optional; when null, progress from the reader is dropped.
        /// </summary>
        public EventLogProcessorProgressDelegate ProcessReadProgress
        {
            get
            {
                return _evtProcessReadProgress;
            }

            set
            {
                _evtProcessReadProgress = value;
            }
        }

        public string ResultsMessage
        {
            get
            {
                // Example: after 3 entries with two handlers this yields "Read 3 event log
                // entries." followed by each handler's message on its own line, indented two
                // spaces.
                StringBuilder sb = new StringBuilder();

                sb.Append("Read " + _eventsRead.ToString() + " event log entries.");

                foreach (IEventEntryHandler entryHandler in _entryHandlerList)
                {
                    sb.Append("\n  ");  /* Some padding at the beginning. */
                    sb.Append(entryHandler.ResultsMessage);
                }
                return sb.ToString();
            }
        }
    }
}
