using System;
using System.IO;
using System.Collections.Specialized;
using BRABEVIO.Common.IO.CSVParser;

namespace BRABEVIO.Common.IO.CSRParser
{
	/// <summary>
	/// Provides the functionality to parse a client (legacy) usage record
	/// 
	/// CLIENT USAGE RECORD FORMAT. 
	/// 
	///		recHeader, dmStart, dmEnd, tStart, tEnd, timeUnit, numIdents, {Idents..}, numResources, {resources {.. }} 
	///      
	///   Example: 
	///		S390DB2,20011029,,20:40:47,,2,10,Account_Code,USRA001,Start_Date,2001302,Shift,2,System_ID,PT71,Work_ID,PROD,
	///             DB2_System_ID,PT71,Connection_Name,SERVER,Plan_name,DISTSERV,Authorization_ID,USRA001,Correlation_ID,Program,08,
	///             ZZ33,425,ZZ35,2983,ZZ36,58229,ZZ32,135.39,ZZ34,211.5,ZZ37,101.68,ZZ38,123.02,Num_Rcds,425
	/// </summary>
	public class CSRReader
	{
		#region Member variables 
		private StreamReader				_streamInput = null;
		private CSRRecord					_csrRecord = new CSRRecord();
		#endregion
		
		#region Support for loading file 
		public CSRRecord CurrentCSRRecord 
		{
			get { return _csrRecord; }
		}

		public bool FileAtEnd
		{
			get 
			{ 
				// A reader that was never opened, or has been closed, reports end of file.
				if (null == _streamInput)
					return true;
				return (_streamInput.Peek()==-1);
			}
		}

		public void FileOpen(string filename) 
		{
			//
			// Close any open file
			//
			FileClose();

			//
			// Open our file
			//
			_streamInput = File.OpenText(filename);
		}

		/// <summary>
		/// Read the next record of input
		/// </summary>
		/// <returns>bool - true if data was read, else false</returns>  
		public bool FileMoveNext() 
		{
			// The current record is reused and overwritten by each call, so callers must copy
			// anything they keep before moving on.
			bool dataRead = false; 

			if (!FileAtEnd)
			{
				// A parse failure throws here, with the stream already past the bad line.
				_csrRecord.ParseRecord(_streamInput.ReadLine());
				dataRead = true;
			}

			return dataRead;
		}

		/// <summary>
		/// Safe to call repeatedly; the stream reference is nulled after closing.
		/// </summary>
		public void FileClose() 
		{
			if (null != _streamInput)
			{
				_streamInput.Close();
				_streamInput = null;
			}
		}
		#endregion
	}

	/// <summary>
	/// Represents a client usage record.
	/// 
	/// CLIENT USAGE RECORD FORMAT. 
	/// 
	///		recHeader, dmStart, dmEnd, tStart, tEnd, timeUnit, numIdents, {Idents..}, numResources, {resources {.. }} 
	/// </summary>
	public class CSRRecord
	{
		#region Member Variables
		private string						_recordHeader;
		private DateTime					_dateStart;
		private DateTime					_dateEnd;
		private char						_shiftCode;
		private CSRIdentifierCollection		_listIdentifiers = new CSRIdentifierCollection();
		private CSRResourceCollection		_listResources = new CSRResourceCollection();
		private ICSVParser					_csvParser = new CSVParserByChar();
		/// <summary>
		/// Dates are parsed with a fixed en-US culture so the result does not depend on the
		/// machine's regional settings.
		/// </summary>
		private System.Globalization.CultureInfo _CultureInfo = new System.Globalization.CultureInfo("en-US"); 
		#endregion

		/// <summary>
		/// Clear runs in the constructor so a new record has the same defaults as one reset before
		/// parsing.
		/// </summary>
		public CSRRecord()
		{
			_csvParser.FieldDelimiter = ',';
			_csvParser.TextQualifier = '"';
			Clear();
		}

		#region Record Parsing 
		public string AsServerResourceRecord 
		{
			get 
			{ 
				// Identifier values holding a comma or space are written inside double quotes so
				// the reader's text qualifier keeps them as one field.
				char[] specialChars = new char[] { ',', ' ' };      // Look for this special characters when writing
				System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();

				// Build up the return string
				//	First the fixed information
				strBuilder.Append(_recordHeader);			strBuilder.Append(",");
				// Output puts date start and date end before time start and time end, matching the
				// field order read back in ParseRecord.
				strBuilder.Append(_dateStart.ToString("yyyyMMdd"));		strBuilder.Append(",");
				strBuilder.Append(_dateEnd.ToString("yyyyMMdd"));		strBuilder.Append(",");
				strBuilder.Append(_dateStart.ToString("HH:mm:ss"));		strBuilder.Append(",");
				strBuilder.Append(_dateEnd.ToString("HH:mm:ss"));		strBuilder.Append(",");
				// Only a digit shift code 1 to 9 is written; otherwise the field is left empty but
				// its comma is still emitted to keep field positions.
				if (_shiftCode>='1' && _shiftCode<='9') { strBuilder.Append(_shiftCode); } strBuilder.Append(",");
				strBuilder.Append(_listIdentifiers.Count.ToString());		strBuilder.Append(",");

				// Now for each identifier
				for (int i=0; i<_listIdentifiers.Count; i++) 
				{
					CSRIdentifier csrIdent = _listIdentifiers.Item(i);
					strBuilder.Append(csrIdent.Name.ToString());							strBuilder.Append(",");
					// Assumes Name and Value are non-null; a null throws.
					if (-1 == csrIdent.Value.LastIndexOfAny(specialChars)) 
					{
						strBuilder.Append(csrIdent.Value);
					}
					else 
					{
						strBuilder.Append('\"'); strBuilder.Append(csrIdent.Value); strBuilder.Append('\"');
					}
					strBuilder.Append(",");
				}

				// Next resources
				strBuilder.Append(_listResources.Count.ToString());			strBuilder.Append(",");
				for (int i=0; i<_listResources.Count; i++) 
				{
					CSRResource csrRes = _listResources.Item(i);
					strBuilder.Append(csrRes.RateCode);							strBuilder.Append(",");

					// Write out decimals with the precision they were read in with.
					// Sometimes there are resources in odd counts.  
					if (csrRes.Value == Decimal.Truncate(csrRes.Value) ||
						csrRes.Precision < 0)
					{
						strBuilder.Append(csrRes.Value.ToString());						
					}
					else 
					{
						System.Text.StringBuilder precisionString = new System.Text.StringBuilder(64);
						// Format is 17 optional digits, a required units digit and Precision
						// required decimals; Precision 2 with value 135.3 gives "135.30",
						// restoring trailing zeros lost on parse.
						for (int p=0; p<17; p++) 
						{
							precisionString.Append("#"); 
						}
						precisionString.Append("0"); 
						if (csrRes.Precision > 0) 
						{
							precisionString.Append(".");
							for (int p=0; p<csrRes.Precision; p++) 
							{
								precisionString.Append("0"); 
							}
						}
						strBuilder.Append(csrRes.Value.ToString(precisionString.ToString()));
					}
					// No comma after the last resource, so a line never ends with an empty
					// trailing field.
					if (i+1<(_listResources.Count)) 
					{
						strBuilder.Append(",");
					}
				}
			
				return strBuilder.ToString();
			}
		}

		public void ParseRecord(string record) 
		{
			// The line is split before Clear, so a null line fails before the previous record's
			// data is discarded.
			string[] parsedRecord = (string[]) _csvParser.ParseLine(record);

			// Clear out any previously read file
			Clear();

			// Now go through the rest of the record
			int fldPosn = 0;

			//
			// Just read the whole thing as a string 
			_recordHeader = parsedRecord[fldPosn++].ToLower().Trim();

			//
			// Fields are date start, date end (yyyyMMdd), time start, time end (HH:mm:ss); an empty
			// date keeps the value Clear set, MinValue for the start and MaxValue for the end.
			string[] dateFormats = new string[] { "yyyyMMdd HH:mm:ss", "yyyyMMdd" };
			if (parsedRecord[fldPosn].Length > 0)
				_dateStart = DateTime.ParseExact((parsedRecord[fldPosn] + " " + parsedRecord[fldPosn+2]).Trim(), dateFormats, _CultureInfo, System.Globalization.DateTimeStyles.None);
			if (parsedRecord[fldPosn+1].Length > 0)
				_dateEnd = DateTime.ParseExact((parsedRecord[fldPosn+1] + " " + parsedRecord[fldPosn+3]).Trim(), dateFormats, _CultureInfo, System.Globalization.DateTimeStyles.None);
			fldPosn += 4;

			//
			// Shift Code 
			string shiftCode = parsedRecord[fldPosn++];
			// An empty shift field leaves the shift code as the null char set by Clear.
			if (shiftCode.Length > 0) 
			{
				_shiftCode = shiftCode[0];
			}

			//
			// Read in the identifier blocks
			int numIdentifiers = 0; 
			try
			{ 
				numIdentifiers = System.Convert.ToInt32(parsedRecord[fldPosn++]); 
			} 
			catch 
			{ 
				// A non-numeric identifier count becomes a CSRParserException; a missing trailing
				// field throws IndexOutOfRange instead, outside this catch.
				throw new CSRParserException("ERROR: Invalid field for number of identifier fields."); 
			}
			
			CSRIdentifier csrIdent;
			// Counts larger than the fields present throw IndexOutOfRange outside any catch.
			for (int i=0; i<numIdentifiers; i++) 
			{
				csrIdent = new CSRIdentifier();
				csrIdent.Name = parsedRecord[fldPosn++];
				csrIdent.Value = parsedRecord[fldPosn++];
				_listIdentifiers.Add(csrIdent);
			}

			//
			// Read in the resource blocks 
			int numResources = 0; 
			try 
			{ 
				numResources = System.Convert.ToInt32(parsedRecord[fldPosn++] ); 
			} 
			catch 
			{ 
				throw new CSRParserException("ERROR: Invalid field for number of resource fields."); 
			}
			
			CSRResource csrResource;
			int precision; 
			decimal resourceValue;
			for (int i=0; i<numResources; i++) 
			{
				resourceValue = 0;
				try 
				{
					csrResource = new CSRResource();
					csrResource.RateCode = parsedRecord[fldPosn++];
					// Resource may be given in fixed point automatically read out the precision 
					// and factually convert the resource value to a decimal value
					string resourceString = parsedRecord[fldPosn++]; 
					// decimal.Parse and the separator test both use the current culture, unlike
					// the dates.
					resourceValue = decimal.Parse(resourceString); 					
					// Precision is the number of characters after the last decimal separator:
					// "135.39" gives 2, "425" gives -1.
					if (resourceString.IndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) > -1)
					{
						// Note the precision 
						precision = resourceString.Length - resourceString.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) - 1;
					} 
					else 
					{
						// No fixed precision
						precision = -1;
					}
					csrResource.Precision =  precision; 
					csrResource.Value = resourceValue; 
				} 
				catch 
				{
					// Any failure in a resource pair, including running past the end of the
					// fields, is reported as an invalid resource value.
					throw new CSRParserException("ERROR: Invalid field for resource value."); 
				}
				_listResources.Add(csrResource);
			}
		}
		#endregion 

		#region Clean Up 
		//
		//	Clears out any internal state (file buffers)
		//
		public void Clear() 
		{
			// Dates are reset to MinValue start and MaxValue end, the widest range, unlike the
			// analyzer's starting values.
			_recordHeader	= null;
			_dateStart		= DateTime.MinValue;
			_dateEnd		= DateTime.MaxValue;
			_shiftCode		= '\0';    // NULL char 
			_listIdentifiers.Clear();
			_listResources.Clear();
		}
		#endregion

		#region Properties 
		public DateTime DateEnd
		{
			get { return _dateEnd; }
			set { _dateEnd = value; }
		}
		public DateTime DateStart
		{
			get { return _dateStart; }
			set { _dateStart = value; }
		}
		public CSRIdentifierCollection Identifiers
		{
			get { return _listIdentifiers; }
			set { _listIdentifiers = value; }
		}
		public string RecordHeader
		{
			get { return _recordHeader; }
			set { _recordHeader = value; }
		}
		public CSRResourceCollection Resources
		{
			get { return _listResources; }
			set { _listResources = value; }
		} 
		public char ShiftCode
		{
			get { return _shiftCode; }
			set { _shiftCode = value; }
		}
		#endregion Properties
	}	

	/// <summary>
	/// Standard resource representation for a CSR.
	/// </summary>
	public class CSRResource : ICloneable
	{
		#region Member Variables 
		/// <summary>
		/// -1 means no fixed precision, so the writer uses default formatting.
		/// </summary>
		private int		_precision = -1;   // Number of places after decimal point
		private string	_rateCode = null;
		private decimal	_value = 0;
		#endregion 

		// Ctor 
		public CSRResource() : this(null, 0, -1) {}
		public CSRResource(string rateCode, decimal resourceValue) : this(rateCode, resourceValue, -1) {}
		public CSRResource(string rateCode, decimal resourceValue, int precision) 
		{
			_rateCode = rateCode;
			_value = resourceValue; 
			_precision = precision; 
		}

		#region Properties 
		public string RateCode
		{
			get { return _rateCode; }
			set { _rateCode = value; }
		}
		public decimal Value
		{
			get { return _value; }
			set { _value = value; }
		}
		public int Precision
		{
			get { return _precision; }
			set { _precision = value; }
		}
		#endregion 

		#region Methods
		//
		// Create and return a copy of this object.
		//
		// RETURN: new copy of this object. 
		public Object Clone() 
		{
			// Precision is copied, so the writer restores the clone's trailing decimal zeros too.
			return new CSRResource(RateCode, Value, Precision);
		}
		#endregion
	}

	/// <summary>
	/// Support for our resource records 
	/// </summary>
	public class CSRResourceCollection : NameObjectCollectionBase, ICloneable
	{
		public void Add(CSRResource csrResource)
		{
			BaseAdd(csrResource.RateCode, csrResource);
		}
		public void Clear()
		{
			while (Count > 0)
			{
				BaseRemoveAt(0);
			}
			BaseClear();
		}

		//
		// Create and return a copy of this object.
		//
		// RETURN: new copy of this object. 
		public Object Clone() 
		{
			CSRResourceCollection newCloneCsrCollection  = new CSRResourceCollection();
			for (int i=0; i<Count; i++) 
			{
				newCloneCsrCollection.Add(Item(i).Clone() as CSRResource);
			}
			return newCloneCsrCollection;
		}
		
		public CSRResource Item(int idx)
		{
			// Out-of-range indexes return null here rather than throwing.
			if (idx<0 || idx>=Count)
				return null;
			return (CSRResource)(BaseGet(idx));
		}
	}

	/// <summary>
	/// Writes BRABEVIO Resource objects out to a file 
	/// </summary>
	public class CSRWriter
	{
		private StreamWriter	_streamOutput = null; 

		#region Support for loading file 
		public void FileOpen(string filename, bool overwrite) 
		{
			//
			// Close any open file
			//
			FileClose();

			//
			// Open our file
			//
			if (File.Exists(filename))
			{
				if (overwrite)
				{
					_streamOutput = File.CreateText(filename);
				}
				else 
				{
					// Append onto it...
					_streamOutput = File.AppendText(filename);
				}
			} 
			else 
			{
				// Create it...
				_streamOutput = File.CreateText(filename);
			}
		}
		public void FileClose() 
		{
			if (null != _streamOutput)
			{
				_streamOutput.Close();
				_streamOutput = null;
			}
		}

		#endregion

		/// <summary>
		/// Given a CSRRecord object, write it out to our output file.
		/// </summary>
		public void WriteCSRRecord(CSRRecord BRABEVIOServerResourceRecord)
		{
			// Writing before FileOpen or after FileClose throws.
			if (null == _streamOutput)
			{
				throw new System.IO.IOException("Output file has not been opened.");
			}
			_streamOutput.WriteLine(BRABEVIOServerResourceRecord.AsServerResourceRecord); 
		}
	}

	/// <summary>
	/// Summary description for UnitTest.
	/// </summary>
	public class UnitTest
	{
		//---------------------------------------------------------------------
		// UnitTest MAIN 
		public static void Main() 
		{
			// TestCSRRecord is not called from Main.
			TestCSRReader();
			TestCSRWriter();
		}

		private static void TestCSRRecord() 
		{
 			Console.WriteLine("***Start CSR Record testing...");
			CSRRecord tstCsr = new CSRRecord();

			tstCsr.ParseRecord("S390DB2,20011029,,20:40:47,,2,10,Account_Code,USRA001,Start_Date,2001302,Shift,2,System_ID,PT71,Work_ID,PROD,DB2_System_ID,PT71,Connection_Name,SERVER,Plan_name,DISTSERV,Authorization_ID,USRA001,Correlation_ID,Program,08,ZZ33,425,ZZ35,2983,ZZ36,58229,ZZ32,135.39,ZZ34,211.5,ZZ37,101.68,ZZ38,123.02,Num_Rcds,425");	 
			DisplayCSRRecord(tstCsr); 
			Console.WriteLine("***Stop CSR Record testing...");
			Console.WriteLine("");
		}

		private static void TestCSRReader() 
		{
			Console.WriteLine("***Start CSR Parser testing...");
			CSRReader tstFileRead = new CSRReader();

			try 
			{
				tstFileRead.FileOpen(@"E:\WorkArea\csrparse\Sample.txt");
			} 
			catch 
			{
				Console.WriteLine("Unable to open input file...");
				return;
			}
			// FileAtEnd is checked before each read, so the last record is displayed once.
			while (!tstFileRead.FileAtEnd) 
			{
				tstFileRead.FileMoveNext();
				DisplayCSRRecord(tstFileRead.CurrentCSRRecord);
			}
			tstFileRead.FileClose();
			Console.WriteLine("***Stop CSR Parser testing...");
		}

		private static void TestCSRWriter() 
		{
			Console.WriteLine("***Start CSR Writer testing...");
			CSRReader tstFileRead = new CSRReader();
			CSRWriter tstFileWrite = new CSRWriter(); 

			try 
			{
				tstFileRead.FileOpen(@"E:\WorkArea\csrparse\Sample.txt");
			} 
			catch 
			{
				Console.WriteLine("Unable to open input file...");
				return;
			}

			try 
			{
				tstFileWrite.FileOpen(@"E:\WorkArea\csrparse\SampleOut.txt", false);
			} 
			catch 
			{
				Console.WriteLine("Unable to open output file...");
				tstFileRead.FileClose();
				return;
			}

			while (!tstFileRead.FileAtEnd) 
			{
				tstFileRead.FileMoveNext();
				tstFileWrite.WriteCSRRecord(tstFileRead.CurrentCSRRecord);
			}
			tstFileRead.FileClose();
			tstFileWrite.FileClose();
			Console.WriteLine("***Stop CSR Writer testing...");
		}

		private static void DisplayCSRRecord(CSRRecord csr) 
		{
			Console.WriteLine("\tCSR Record");
			Console.WriteLine("\t\tRecord Header:   '{0}'", csr.RecordHeader);
			Console.WriteLine("\t\tDate/Time Start: {0}", csr.DateStart.ToString("yyyyMMdd HH:mm:ss"));
			Console.WriteLine("\t\tDate/Time End:   {0}", csr.DateEnd.ToString("yyyyMMdd HH:mm:ss"));
			Console.WriteLine("\t\tRecord Header:   '{0}'", csr.ShiftCode);

			// Dump identifiers
			Console.WriteLine("\t\tIdentifers ({0}):", csr.Identifiers.Count);
			CSRIdentifier csrIdent;
			for (int i=0; i<csr.Identifiers.Count; i++) 
			{
				csrIdent = csr.Identifiers.Item(i);
				Console.WriteLine("\t\t  Name='{0}', Value='{1}'", csrIdent.Name, csrIdent.Value);
			}

			// Dump resources 
			Console.WriteLine("\t\tResources ({0}):", csr.Resources.Count);
			CSRResource csrRes;
			for (int i=0; i<csr.Resources.Count; i++) 
			{
				csrRes = csr.Resources.Item(i);
				Console.WriteLine("\t\t  RateCode='{0}', Value='{1}'", csrRes.RateCode, csrRes.Value);
			}
		}
	}
}
