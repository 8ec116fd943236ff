using System;
using System.IO;
using BRABEVIO.Common.IO.CSRParser;

namespace BRABEVIO.WinDisk.Loggers {
  /********************************************************************//**
   * <summary>
   * A class that can be used to write line data for resource consumption
   * to a CSRWriter file stream.
   * </summary>
   ***********************************************************************/
  public class LoggerResource : ILogger, IDisposable {

    /// <summary>
    /// Gets or sets the string to use for the log file extention
    /// which is appended after the file name.
    /// </summary>
    public string LogFileExtension {
      get { return _logFileExtension; }
      set { _logFileExtension = value; }
    }

    /// <summary>
    /// Gets or sets the character to use for the log file delimiter
    /// which separates data fields on a log line.
    /// </summary>
    public char LogFileFieldDelimiter {
      get { return _logFileFieldDelimiter; }
      set { _logFileFieldDelimiter = value; }
    }

    /// <summary>
    /// Gets or sets the path and file name to use for the log file.
    /// </summary>
    public string LogFileName {
      get { return _logFileName; }
      set { _logFileName = value; }
    }

    /// <summary>
    /// Gets or sets the string to use for the log file path.
    /// </summary>
    public string LogFilePath {
      get { return _logFilePath; }
      set { _logFilePath = value; }
    }

    /// <summary>
    /// Gets or sets the string to use for the log file prefix.
    /// </summary>
    public string LogFilePrefix {
      get { return _logFilePrefix; }
      set { _logFilePrefix = value; }
    }

    /******************************************************************//**
     * <summary>
     * Method that is called when recursively going through a directory to
     * write the logging information to the CSR file name.
     * </summary>
     * <param name="feed">Feed name.</param>
     * <param name="dirSummary">Summary object that is passed in that has fields
     * populated for the current directory which are then logged.</param>
     * <param name="loggingOptions">frequencies to log for.</param>
     * <returns>True if ok to continue, false if directory should be skipped.
     * </returns>
     ********************************************************************/
    public bool WriteEntry(string feed,
        FileSystemScanner.DirectorySummary dirSummary,
        LoggerOptions loggingOptions) {
      DateTime today = DateTime.Today;
      string fileName = "";

      int numLevels =
          Common.IO.PathUtil.NumLevels(dirSummary.DirectoryName);
      // Deeper folders write nothing, but returning true keeps the scan going; this method never
      // returns false.
      if (numLevels > loggingOptions.Levels) {
        // Levels at or below the one we are logging for.
        return true;
      }

      // open the CSR output file if not already opened.
      if (_csrWriter == null) {
        // Construct the file name.
        if (_logFileName.Length == 0) {
          // The date is taken only when the file is first opened, so a run that crosses midnight
          // keeps writing to the first day's file.
          fileName = _logFilePath + _logFilePrefix +
              today.ToString("yyyyMMdd") + _logFileExtension;
        } else {
          fileName = _logFileName;
        }

        // Create the CSR file.
        _csrWriter = new CSRWriter();
        try {
          _csrWriter.FileOpen(fileName, true);
        } catch (Exception e) {
          // Dropping the writer lets the next call try to open the file again instead of writing
          // to a writer that never opened.
          _csrWriter = null;
          throw e;
        }
      } // end if the CSR file name hasn't been opened yet construct and open it.


      decimal sizeForCSR =
          Convert.ToDecimal(dirSummary.TotalFileSize);
      long filesForCSR = dirSummary.TotalFiles;
      // Subtree totals are added only at exactly the configured depth, so the deepest logged
      // folder carries everything beneath it while shallower folders report only their own files.
      // With Levels 2, a level-2 folder holding 3 files over a subtree of 10 files logs 13.
      if (numLevels == loggingOptions.Levels) {
        // We are in a level that we log for so add the totals.
        sizeForCSR += Convert.ToDecimal(dirSummary.TotalFileSizeSubtree);
        filesForCSR += dirSummary.TotalFilesSubtree;
      }

      // Convert the size to the units that we want to log for.
      sizeForCSR =
          decimal.Round(
          sizeForCSR / loggingOptions.Units, 6);

      // Only write the entry out if there is information
      // to log. Don't want to have all these entries written.
      if (filesForCSR > 0 || sizeForCSR > 0) {
        // The record object is reused on every call, so it must be cleared first or identifiers
        // and resources from the previous folder would pile up.
        _csrRecord.Clear();
        _csrRecord.RecordHeader = "WinDisk";
        _csrRecord.DateStart = loggingOptions.DateStart;
        _csrRecord.DateEnd = loggingOptions.DateEnd;
        _csrRecord.Identifiers.Add(
            new CSRIdentifier("Feed", feed));
        _csrRecord.Identifiers.Add(
            new CSRIdentifier("Path",
            dirSummary.DirectoryName));
        _csrRecord.Identifiers.Add(
            new CSRIdentifier("Folder",
            dirSummary.LowestDirectoryName));
        _csrRecord.Resources.Add(
            new CSRResource("DISKFILE",
            Convert.ToDecimal(filesForCSR)));
        _csrRecord.Resources.Add(
            new CSRResource("DISKSIZE",
            sizeForCSR, 6));
        _csrWriter.WriteCSRRecord(_csrRecord);
      } // end if.
      return true;
    } // end WriteEntry.

    /******************************************************************//**
    * <summary>
    * Implementation of Dispose so that when this resource is no longer used
    * it will properly close the CSR file (if opened).
    * </summary>
    ***********************************************************************/
    public void Dispose() {
      Dispose(true);
      // Take yourself off the finalization queue
      // to prevent finalization code for this object
      // from executing a second time.
      GC.SuppressFinalize(this);
    } // end dispose.

    /******************************************************************//**
    * <summary>
    * Virtual dispose. If inheriting from this class, there is no need to
    * override this as Dispose will already call this function.
    * </summary>
    * <param name="disposing">If disposing is true, this function must be called
    * from the IDispose interface.</param>
    ***********************************************************************/
    protected virtual void Dispose(bool disposing) {
      // The finalizer path closes nothing, since the writer is another managed object that may
      // already have been finalized.
      if (disposing) {
        // The null check makes repeated Dispose calls harmless.
        if (_csrWriter != null) {
          _csrWriter.FileClose();
          _csrWriter = null;
        }
      } // end if disposing.
    } // end dispose.

    /// <summary>
    /// Class destructor.
    /// </summary>
    ~LoggerResource() {
      // Do not re-create Dispose clean-up code here.
      // Calling Dispose(false) is optimal in terms of
      // readability and maintainability.
      Dispose(false);
    } // end destructor.

    private string _logFileExtension = ".txt";
    private char _logFileFieldDelimiter = ',';
    private string _logFileName = "";
    private string _logFilePath = "";
    private string _logFilePrefix = "VallaVik-";

    private CSRWriter _csrWriter = null;
    private CSRRecord _csrRecord = new CSRRecord();



  } // end class LoggerResource.
} // end namespace BRABEVIO.WinDisk.Loggers.
