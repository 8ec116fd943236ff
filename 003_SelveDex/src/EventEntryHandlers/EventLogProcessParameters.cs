/*
 * Holds the options for one processing run: source, log name, date window, reader buffer size and
 * which kind of reader to use.
 */
using System;

namespace SelveDex.EventEntryHandlers
{
    public class EventLogProcessParameters
    {
        public string SourceName = "";
        public string LogName = "";
        public DateTime DateStart = DateTime.Today;
        public DateTime DateEnd = DateTime.Today;
        public uint ReaderBufferSize = 256;
        public EVENTLOGTYPE EventLogType = EVENTLOGTYPE.Undefined;
    }
}
