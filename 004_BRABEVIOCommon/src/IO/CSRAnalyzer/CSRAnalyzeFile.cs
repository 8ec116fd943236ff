using System;
using BRABEVIO.Common.IO.CSRParser; 

namespace BRABEVIO.Common.IO.CSRAnalyzer
{
	/// <summary>
	/// Summary description for CSRAnalyze.
	/// </summary>
	public class CSRAnalyzeFile
	{
		/// <summary>
		/// Analyze a given CSR file.  The parsed file (records, identifiers, resources) are stored in
		/// an array list.  A summary of the data contained in the info is returned in a 
		/// CSRAnalyzerStats object.
		/// </summary>
		/// <param name="CSRFilename">String - name of CSR file to analyze.</param>
		/// <returns>CSRAnalyzerStats - statistics of the file</returns>
		public CSRAnalyzerStats Analyze(string CSRFilename) 
		{
			// Each record overwrites the reader's single CSRRecord, so identifiers and resources
			// are cloned before the stats keep them.
			CSRReader csrReader = new CSRReader(); 
			CSRRecord csrRec = null; 
			CSRAnalyzerStats csrStats = new CSRAnalyzerStats(); 
			
			// Open the file 
			csrReader.FileOpen(CSRFilename); 
			
			// Read in each record...
			while (csrReader.FileMoveNext()) 
			{
				csrRec = csrReader.CurrentCSRRecord; 

				// Track stats for the whole file  
				csrStats.RecordCount++;
				// Record dates widen the file's range; because records cleared to MaxValue end, an
				// unparsed end would push DateRangeEnd to MaxValue.
				if (csrRec.DateStart < csrStats.DateRangeStart) 
				{
					csrStats.DateRangeStart = csrRec.DateStart; 
				}
				if (csrRec.DateEnd > csrStats.DateRangeEnd) 
				{
					csrStats.DateRangeEnd = csrRec.DateEnd; 
				}

				// Track stats for individual record 
				if (csrStats.Records.Item(csrRec.RecordHeader) == null) 
				{
					CSRAnalyzerRecord newCSRAnalyzerRecord = new CSRAnalyzerRecord(); 
					newCSRAnalyzerRecord.RecordHeader = csrRec.RecordHeader; 
					newCSRAnalyzerRecord.Identifiers = (CSRIdentifierCollection)csrRec.Identifiers.Clone();
					newCSRAnalyzerRecord.Resources = (CSRResourceCollection)csrRec.Resources.Clone();
					csrStats.Records.Add(newCSRAnalyzerRecord);
				} 
				else 
				{
					csrStats.Records.Item(csrRec.RecordHeader).Count++;
				}
			}

			// Close the file 
			csrReader.FileClose(); 
			
			// An exception while parsing leaves the file open, since FileClose is only reached
			// after the loop ends normally.
			return csrStats; 
		}
	}
}
