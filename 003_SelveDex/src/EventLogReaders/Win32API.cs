using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32;

namespace SelveDex.EventLogReaders
{
    /// <summary>
    /// P/Invoke declarations for the classic Advapi32 event log API, plus a helper that formats
    /// Win32 error codes.
    /// </summary>
    public sealed class Win32API
    {
        /// <summary>
        /// Sequential layout is the struct default, so the fields map in order onto the fixed
        /// 56-byte record header. Marshal.SizeOf of this struct is where the source name starts.
        /// </summary>
        public struct EVENTLOGRECORD
        {
            public uint length;
            public uint reserved;
            public uint recordNumber;
            public uint timeGenerated;
            public uint timeWritten;
            /// <summary>
            /// The upper 16 bits carry severity, customer and facility bits. The reader keeps only
            /// the low 16 bits.
            /// </summary>
            public uint eventId;
            public ushort eventType;
            public ushort numStrings;
            public ushort eventCategory;
            public ushort reservedFlags;
            public uint closingRecordNumber;
            /// <summary>
            /// Byte offsets here are counted from the start of this record, not from the start of
            /// the read buffer.
            /// </summary>
            public uint stringOffset;
            public uint userSidLength;
            public uint userSidOffset;
            public uint dataLength;
            public uint dataOffset;
            //Then follow: 
            // source name and computer name
            // SourceName  TCHAR[ ] 
            // is a null-terminated string that specifies the name of the module that logged the event. This string must be a subkey of a log type that has been defined in the registry under the Eventlog key. For more information, see Eventlog Registry Key.
            // Computername  TCHAR[ ]is a null-terminated string that specifies the name of the computer where the event occurred. For more information, see Eventlog Registry Key.
            // StringArray  TCHAR[ ]  is an array of insertion strings. For more information, see Eventlog Registry Key.
            // CategoryName  TCHAR[ ]   is a null-terminated string that specifies the name of the event category. This string must be the name of a registry subkey that has an associated message file that provides subkey values for description and category parameters. For more information, see Eventlog Registry Key.
            // Data  PBYTE  is a byte array of event-specific binary data. While the meaning of the data, if any, is source-specific, it is often used to represent unsigned integers or error codes.
        }

        // Flags passed to ReadEventLog
        public const uint EVENTLOG_SEQUENTIAL_READ = 0x0001;
        public const uint EVENTLOG_SEEK_READ = 0x0002;
        public const uint EVENTLOG_FORWARDS_READ = 0x0004;
        public const uint EVENTLOG_BACKWARDS_READ = 0x0008;
        // for FormatMessage function
        public const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        // Event log entry types
        public const uint EVENTLOG_SUCCESS = 0x0000;
        public const uint EVENTLOG_ERROR_TYPE = 0x0001;
        public const uint EVENTLOG_WARNING_TYPE = 0x0002;
        public const uint EVENTLOG_INFORMATION_TYPE = 0x0004;
        public const uint EVENTLOG_AUDIT_SUCCESS = 0x0008;
        public const uint EVENTLOG_AUDIT_FAILURE = 0x0010;

        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_NO_MORE_RECORDS = 38;
        public const int ERROR_HANDLE_EOF = 38;

        /// <summary>
        /// The native function returns a BOOL, so this declaration's IntPtr return type must only
        /// be tested against zero.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern IntPtr GetOldestEventLogRecord(
            IntPtr handle,                  // handle to event log file 
            ref uint OldestRecord
        );

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern bool GetNumberOfEventLogRecords(
            IntPtr handle,                  // handle to event log file 
            ref uint NumberOfRecords
        );

        /// <summary>
        /// With no CharSet, strings marshal as ANSI. This binds to the ANSI function, which is why
        /// records are decoded with PtrToStringAnsi.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern IntPtr OpenEventLog(
            string lpUNCServerName,         // uniform (universal) naming convention (UNC) server name 
            string lpSourceName             // source name 
        );

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern IntPtr OpenBackupEventLog(
            string machineName,
            string fileName
        );

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern int CloseEventLog(
            IntPtr handle                   // handle to event log file 
        );

        /// <summary>
        /// A nonzero return means success. On failure, minBytesNeeded receives the size needed for
        /// the next record when the error is ERROR_INSUFFICIENT_BUFFER.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern int ReadEventLog(
        IntPtr handle,                  // handle to event log file 
        uint readFlags,                 // read flags 
        uint recordOffset,              // offset of starting record 
        IntPtr buffer,                  // address of buffer 
        uint bytesToRead,               // number of bytes to read 
        ref uint bytesRead,             // number of bytes written 
        ref uint minBytesNeeded         // minimum size of buffer  
        );

        /// <summary>
        /// No SetLastError here, and the return value is ignored. An empty buffer is the only
        /// failure signal the helper checks.
        /// </summary>
        [DllImport("Kernel32", CharSet = CharSet.Auto)]
        public static extern int FormatMessage(int flags, IntPtr source, int messageId, int languageId, StringBuilder buffer, int size, IntPtr arguments);

        /// <summary>
        /// Turns a Win32 error code into system message text, with the system default language
        /// chosen by passing 0.
        /// </summary>
        public static string Win32MessageFromRC( int rc )
                                          {
                                            StringBuilder messageBuffer = new StringBuilder(1024);
                                            
                                            // Message text is capped at the buffer capacity of
                                            // 1024 characters.
                                            FormatMessage( FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, rc, 0, messageBuffer, messageBuffer.Capacity, IntPtr.Zero);
                                              
                                            if ( messageBuffer.Length == 0 )
                                                              {
                                                                return "No system message available.";
                                                              }
                                              
                                            return messageBuffer.ToString();
                                          }
}
}
