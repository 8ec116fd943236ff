using System;
using System.IO;
using System.Text;

using BRABEVIO.Common.IO.CSRParser;

using SelveDex.EventLogItems;

namespace SelveDex.Loggers
{
	#region PrintLoggerDetail class
/// <summary>
/// Writes one tab-separated row per print job to a daily text file. The header row is added only
/// when the file is first created.
/// </summary>
internal class PrintLoggerDetail : IPrintLogger, IDisposable
{
	private string _logFileExtension = ".txt";
	private char _logFileFieldDelimiter = (char)9;  // HTAB
	private string _logFileName = "";
	private string _logFilePath = "";
	private string _logFilePrefix = "BRABEVIOPrintLog-";

	public PrintLoggerDetail()
	{ }

	public string LogFileExtension
	{
		get{ return _logFileExtension;		}
		set{ _logFileExtension = value;		}
	}

	public char LogFileFieldDelimiter
	{
		get{ return _logFileFieldDelimiter; }
		set{ _logFileFieldDelimiter = value; }
	}

	public string LogFileName
	{
		get{ return _logFileName;		}
		set{ _logFileName = value;		}
	}

	public string LogFilePath
	{
		get{ return _logFilePath; 		}
		set{ _logFilePath = value;		}
	}

	public string LogFilePrefix
	{
		get{ return _logFilePrefix;		}
		set{ _logFilePrefix = value;	}
	}

	public bool WriteEvent( string feed, EventLogItem eventItem )
	{
		DateTime today = DateTime.Today;
		string logFileName = "";						// full path to log file
		StreamWriter streamOutput = null;	

		StringBuilder strCSRLine;

		// The name is rebuilt on every call, so the first event after midnight starts a new dated
		// file with its own header. The path is concatenated directly, so LogFilePath must end
		// with a separator. For example, "C:\logs\" gives "C:\logs\BRABEVIOPrintLog-20240131.txt".
		if( _logFileName.Length == 0 )
			logFileName = _logFilePath + _logFilePrefix + today.ToString( "yyyyMMdd" ) + _logFileExtension;
		else
			logFileName = _logFileName;

		try
		{
			FileInfo fileInfo = new FileInfo( logFileName );

			// The header is written only when the file is new. Changing the columns below without
			// changing this header would misalign appended rows.
			if (!fileInfo.Exists)
			{	// No file exists yet -- need output columns header..
				streamOutput = fileInfo.CreateText();
				streamOutput.WriteLine( "RecordType" + _logFileFieldDelimiter
					+ "JobID" + _logFileFieldDelimiter
					+ "MachineName" + _logFileFieldDelimiter
					+ "UserName" + _logFileFieldDelimiter
					+ "PrinterName" + _logFileFieldDelimiter
					+ "PrintServerName" + _logFileFieldDelimiter
					+ "PrinterShareName" + _logFileFieldDelimiter
					+ "JobName" + _logFileFieldDelimiter
					+ "PortName" + _logFileFieldDelimiter
					+ "SubmitKBytes" + _logFileFieldDelimiter
					+ "PrintKBytes" + _logFileFieldDelimiter
					+ "SubmitPageCount" + _logFileFieldDelimiter
					+ "PrintPageCount" + _logFileFieldDelimiter
					+ "Copies" + _logFileFieldDelimiter
					+ "Priority" + _logFileFieldDelimiter
					+ "SubmitDateTime" + _logFileFieldDelimiter
					+ "CompleteDateTime" + _logFileFieldDelimiter
					+ "DuplexType" + _logFileFieldDelimiter
					+ "FormName" + _logFileFieldDelimiter
					+ "Orientation" + _logFileFieldDelimiter
					+ "PrintQuality" + _logFileFieldDelimiter
					+ "PaperSource" + _logFileFieldDelimiter
					+ "PaperSize" + _logFileFieldDelimiter
					+ "ColorOutput" );
			}
			else
			{
				streamOutput = fileInfo.AppendText();
			}

			strCSRLine = new StringBuilder();
			strCSRLine.Append( "P" );														// RecordType
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( eventItem.ReplacementStrings[0] );							// JobID
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );														// MachineName
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( eventItem.UserName );										// UserName
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( eventItem.ReplacementStrings[3] );							// PrinterName
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );														// PrintServerName
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );														// PrinterShareName
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( eventItem.ReplacementStrings[1] );							// Job Name
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( eventItem.ReplacementStrings[4] );							// PortName
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );														// SubmitKBytes
			strCSRLine.Append( _logFileFieldDelimiter );
			// Integer division truncates and anything under 1 KB is shown as 1, so 500 bytes gives
			// 1 and 3000 gives 2. Int32.Parse throws on text that is not a number or is above
			// Int32.MaxValue, and that propagates out of this method.
			Int32 iPrintSize = Int32.Parse(eventItem.ReplacementStrings[5]);
			iPrintSize /= 1024;
			if (iPrintSize <= 0) iPrintSize = 1;
			strCSRLine.Append( iPrintSize.ToString() );										// PrintKBytes
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );														// SubmitPageCount
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( eventItem.ReplacementStrings[6] );							// PrintPageCount
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "1" );														// Copies
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );														// Priority
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );														// SubmitDateTime
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( eventItem.TimeGenerated.ToString( "yyyyMMdd HH:mm:ss" ) );	// CompleteDateTime
			strCSRLine.Append( _logFileFieldDelimiter );
			// These seven placeholders fill DuplexType through ColorOutput in header order, so
			// fields must be added or removed in the same position in both places.
			strCSRLine.Append( "-" );
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );
			strCSRLine.Append( _logFileFieldDelimiter );
			strCSRLine.Append( "-" );
			streamOutput.WriteLine( strCSRLine.ToString() );

			// The file is opened and closed for every event, so nothing stays open between calls
			// and Dispose has nothing to release.
			streamOutput.Close();
		}
		catch( Exception exc )
		{
			// close file resources
			if (streamOutput != null)
				streamOutput.Close();

			throw exc;
		}

		return true;
	}

	//Implement IDisposable.
	#region IDisposable Members

	// Dispose() calls Dispose(true)
	public void Dispose() 
	{
		Dispose(true);
		// take this object off the finalization queue 
		// and prevent finalization code for this object
		// from executing a second time.
		GC.SuppressFinalize(this);
	}

	// dispose of the resources that we have allocated
	protected virtual void Dispose(bool disposing) 
	{
		if(disposing) 
		{
			// because disposing is true, the method was called 
			// from the public Dispose() method.
			//
			// dispose of all the managed resources
			// (managed resources are sub-objects
			//  that have Dispose() methods)
		}
		/* else [disposing==false] means that this method
		 * was invoked by the .NET's finalization
		 * process.  In this case we should only cleanup 
		 *  unmanaged resources.
		 */
	}
	
	~PrintLoggerDetail() // C# finalizer syntax for finalization code.
	{
		// This code will be called if user forgets 
		// to call Dispose(). 
		// We cannot allow exception to be thrown here.
		Dispose(false);
	}

	#endregion

}
#endregion

#region PrintLoggerResource class
/// <summary>
/// Writes one "EvtPrt" record per print job, with size in KB and page count as resources. The
/// writer opened on the first event stays open until Dispose.
/// </summary>
internal class PrintLoggerResource : IPrintLogger, IDisposable
{
	private string _logFileExtension = ".txt";
	private char _logFileFieldDelimiter = ',';
	private string _logFileName = "";
	private string _logFilePath = "";
	private string _logFilePrefix = "BRABEVIOPrintLog-";

	private CSRWriter _csrWriter = null;
	private CSRRecord _csrRecord = new CSRRecord();

	public PrintLoggerResource()
	{ }

	public string LogFileExtension
	{
		get{ return _logFileExtension;		}
		set{ _logFileExtension = value;		}
	}

	public char LogFileFieldDelimiter
	{
		get{ return _logFileFieldDelimiter; }
		set{ _logFileFieldDelimiter = value; }
	}

	public string LogFileName
	{
		get{ return _logFileName;		}
		set{ _logFileName = value;		}
	}

	public string LogFilePath
	{
		get{ return _logFilePath; 		}
		set{ _logFilePath = value;		}
	}

	public string LogFilePrefix
	{
		get{ return _logFilePrefix;		}
		set{ _logFilePrefix = value;	}
	}

	public bool WriteEvent( string feed, EventLogItem eventItem )
	{
		DateTime today = DateTime.Today;
		string logFileName = "";						// full path to log file

		// The file name is fixed when the writer is first opened, and later calls reuse that
		// writer. An instance kept past midnight goes on writing to the earlier day's file.
		if( _csrWriter == null )
		{	// initialize a new CSR for printer event
			if( _logFileName.Length == 0 )
				logFileName = _logFilePath + _logFilePrefix + today.ToString( "yyyyMMdd" ) + _logFileExtension;
			else
				logFileName = _logFileName;

			_csrWriter = new CSRWriter();
			try
			{
				_csrWriter.FileOpen( logFileName, true );
			}
			catch( Exception exc )
			{	// have to mark the writer null, or else will have unflushed cache at object Dispose()
				_csrWriter = null;
				throw exc;
			}
		}

		// The same record object is reused for every event, so Clear() must come first or
		// identifiers and resources from the previous event would be written again.
		_csrRecord.Clear();
		_csrRecord.RecordHeader = "EvtPrt";												// record event as printer event
		_csrRecord.DateStart = eventItem.TimeGenerated;									// start time of job printing 
		_csrRecord.DateEnd = eventItem.TimeGenerated;									// end time of job printing
		_csrRecord.Identifiers.Add( new CSRIdentifier( "Feed", feed ) );				// log feed identifier
		_csrRecord.Identifiers.Add( new CSRIdentifier( "UserName", eventItem.ReplacementStrings[2] ) );
		_csrRecord.Identifiers.Add( new CSRIdentifier( "PrinterName", eventItem.ReplacementStrings[3] ) );
		_csrRecord.Identifiers.Add( new CSRIdentifier( "JobNumber", eventItem.ReplacementStrings[0] ) );
		_csrRecord.Identifiers.Add( new CSRIdentifier( "JobName", eventItem.ReplacementStrings[1] ) );
		_csrRecord.Identifiers.Add( new CSRIdentifier( "PortName", eventItem.ReplacementStrings[4] ) );

		// add printer job size
		ulong printKB;
		// This catch also wraps any failure from Resources.Add, and the record is then never
		// written. The size resource stays on the shared record only until Clear() at the start of
		// the next call.
		try
		{
			printKB = 0;
			long printKBtest;
			
			printKBtest = long.Parse( eventItem.ReplacementStrings[5] );
			// A negative size keeps only its low 31 bits before dividing, so -1 becomes 2147483647
			// and then 2097151 KB. Unlike the detail logger, sizes under 1024 bytes record 0 here.
			if (printKBtest >= 0) printKB = (ulong) (printKBtest / 1024);
			else printKB = (ulong) ((printKBtest & 0x7fffffff) / 1024);
			_csrRecord.Resources.Add( new CSRResource( "WPRTPRKB" , printKB ) );
		}
		catch( Exception )
		{
			throw new Exception( "Bad print job size reported on printer '" + eventItem.ReplacementStrings[3]
				+ "', job number " + eventItem.ReplacementStrings[0] + " - '" + eventItem.ReplacementStrings[1]
				+ "' on " + eventItem.TimeWritten.ToString( "yyyyMMdd HH:mm:ss" ) + ".  Record skipped." );
		}

		// add printer page count
		try
		{
			long printPageCount;
			printPageCount = long.Parse( eventItem.ReplacementStrings[6] );
			// A negative count is sent through the same catch, so callers get a single "Record
			// skipped" message for both parse and range failures.
			if (printPageCount < 0) throw new Exception( "Invalid page count." );
			_csrRecord.Resources.Add( new CSRResource( "WPRTPRPC" , printPageCount ) );
		}
		catch( Exception )
		{
			throw new Exception( "Bad page count reported on printer '" + eventItem.ReplacementStrings[3]
				+ "', job number " + eventItem.ReplacementStrings[0] + " - '" + eventItem.ReplacementStrings[1]
				+ "' on " + eventItem.TimeWritten.ToString( "yyyyMMdd HH:mm:ss." ) + ".  Record skipped." );
		}

		_csrWriter.WriteCSRRecord( _csrRecord );	// write CSR record

		return true;
	}

	//Implement IDisposable.
	#region IDisposable Members

	// Dispose() calls Dispose(true)
	public void Dispose() 
	{
		Dispose(true);
		// take this object off the finalization queue 
		// and prevent finalization code for this object
		// from executing a second time.
		GC.SuppressFinalize(this);
	}

	// dispose of the resources that we have allocated
	protected virtual void Dispose(bool disposing) 
	{
		if(disposing) 
		{
			// because disposing is true, the method was called 
			// from the public Dispose() method.
			//
			// dispose of the managed resource
			// (managed resources are sub-objects
			//  that have Dispose() methods)
			if( _csrWriter != null )
			{
				// Only this path closes the writer; the finalizer passes false and leaves it open.
				// Setting it to null makes a second Dispose do nothing, and a later WriteEvent
				// opens a new writer.
				_csrWriter.FileClose();
				_csrWriter = null;
			}
		}
		/* else [disposing==false] means that this method
		 * was invoked by the .NET's finalization
		 * process.  In this case we should only cleanup 
		 *  unmanaged resources.
		 */
	}
	
	~PrintLoggerResource() // C# finalizer syntax for finalization code.
	{
		// This code will be called if user forgets 
		// to call Dispose(). 
		// We cannot allow exception to be thrown here.
		Dispose(false);
	}

	#endregion
}
#endregion

#region UPSLoggerResource class
/// <summary>
/// Writes one "EvtUPS" record per power outage, with its duration in seconds and a count of 1. The
/// writer is held open until Dispose, like the print resource logger.
/// </summary>
internal class UPSLoggerResource : IUPSLogger, IDisposable
{
	private string _logFileExtension = ".txt";
	private char _logFileFieldDelimiter = ',';
	private string _logFileName = "";
	private string _logFilePath = "";
	private string _logFilePrefix = "CIMSUPSLog-";

	private CSRWriter _csrWriter = null;
	private CSRRecord _csrRecord = new CSRRecord();

	public UPSLoggerResource()
	{ }

	public string LogFileExtension
	{
		get{ return _logFileExtension;		}
		set{ _logFileExtension = value;		}
	}

	public char LogFileFieldDelimiter
	{
		get{ return _logFileFieldDelimiter; }
		set{ _logFileFieldDelimiter = value; }
	}

	public string LogFileName
	{
		get{ return _logFileName;		}
		set{ _logFileName = value;		}
	}

	public string LogFilePath
	{
		get{ return _logFilePath; 		}
		set{ _logFilePath = value;		}
	}

	public string LogFilePrefix
	{
		get{ return _logFilePrefix;		}
		set{ _logFilePrefix = value;	}
	}

	public bool WriteEvent( string feed, DateTime powerOffDateTime, DateTime powerOnDateTime )
	{
		DateTime today = DateTime.Today;
		string logFileName = "";						// full path to log file

		// The file name is fixed when the writer is first opened, so an instance that stays alive
		// past midnight keeps writing to the earlier day's file.
		if( _csrWriter == null )
		{	// initialize a new CSR for UPS event
			if( _logFileName.Length == 0 )
				logFileName = _logFilePath + _logFilePrefix + today.ToString( "yyyyMMdd" ) + _logFileExtension;
			else
				logFileName = _logFileName;

			_csrWriter = new CSRWriter();
			try
			{
				_csrWriter.FileOpen( logFileName, true );
			}
			catch( Exception exc )
			{	// have to mark the writer null, or else will have unflushed cache at object Dispose()
				_csrWriter = null;
				throw exc;
			}
		}

		_csrRecord.Clear();
		_csrRecord.RecordHeader = "EvtUPS";													// record event as UPS event
		_csrRecord.DateStart = powerOffDateTime;											// start time of power event
		_csrRecord.DateEnd = powerOnDateTime;												// end time of power event
		_csrRecord.Identifiers.Add( new CSRIdentifier( "Feed", feed ) );					// log feed identifier

		TimeSpan powerEventElapsedTime = powerOnDateTime.Subtract( powerOffDateTime );		// get power event length
		// When both times are equal this gives a 1-second event. A 90.5-second outage is recorded
		// as 90.5, since TotalSeconds keeps fractions.
		if( powerEventElapsedTime.TotalSeconds <= 0 )
			powerEventElapsedTime = new TimeSpan( 0, 0, 1 );	// make sure power event is 1 second or greater
		_csrRecord.Resources.Add( new CSRResource( "EVTUPSBT" , (decimal)powerEventElapsedTime.TotalSeconds ) );	// power event elapsed time
		_csrRecord.Resources.Add( new CSRResource( "EVTUPSCT" , 1M ) );		// power event count

		_csrWriter.WriteCSRRecord( _csrRecord );	// write CSR record

		return true;
	}

	//Implement IDisposable.
	#region IDisposable Members

	// Dispose() calls Dispose(true)
	public void Dispose() 
	{
		Dispose(true);
		// take this object off the finalization queue 
		// and prevent finalization code for this object
		// from executing a second time.
		GC.SuppressFinalize(this);
	}

	// dispose of the resources that we have allocated
	protected virtual void Dispose(bool disposing) 
	{
		if(disposing) 
		{
			// because disposing is true, the method was called 
			// from the public Dispose() method.
			//
			// dispose of the managed resource
			// (managed resources are sub-objects
			//  that have Dispose() methods)
			if( _csrWriter != null )
			{
				// Only this path closes the writer; the finalizer passes false and leaves it open.
				// Setting it to null makes a second Dispose do nothing, and a later WriteEvent
				// opens a new writer.
				_csrWriter.FileClose();
				_csrWriter = null;
			}
		}
		/* else [disposing==false] means that this method
		 * was invoked by the .NET's finalization
		 * process.  In this case we should only cleanup 
		 *  unmanaged resources.
		 */
	}
	
	~UPSLoggerResource() // C# finalizer syntax for finalization code.
	{
		// This code will be called if user forgets 
		// to call Dispose(). 
		// We cannot allow exception to be thrown here.
		Dispose(false);
	}

	#endregion
}
#endregion

}
