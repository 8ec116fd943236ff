using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace BRABEVIO.Common.IO.CSVParser
{
	/// <summary>
	/// CSVParser.cs 
	///		.Net implementation of methods for parsing (CSV Files) Comma-Separated Value files
	/// </summary>
	public interface ICSVParser
	{
		char FieldDelimiter { get; set; }
		char TextQualifier { get; set; }
		IList ParseLine(string lineToParse);
	}

	/// <summary>
	/// Character driven parser.  Very fast and reasonbly smart.
	/// </summary>
	public class CSVParserByChar : ICSVParser
	{
		#region Memeber variables 
		private char				_FieldDelimiter = ',';
		private char				_TextQualifier = '\"';
		private ArrayList			_fieldList = new ArrayList();
		#endregion 

		#region Properties 
		public char FieldDelimiter 
		{ 
			set { _FieldDelimiter = value; } 
			get { return _FieldDelimiter; } 
		}
		public char TextQualifier 
		{ 
			set { _TextQualifier = value; } 
			get { return _TextQualifier; } 
		}
		#endregion 

		#region Methods

		/// <summary>
		/// Fields are split on FieldDelimiter except inside TextQualifier quotes; the quotes
		/// themselves are dropped from the field.
		/// </summary>
		public IList ParseLine(string lineToParse) 
		{
			bool bQuoted = false;   // single quote mode
			int i=0,j=0;
			
			// The list is reused between calls, so one parser instance must not be shared across
			// threads.
			_fieldList.Clear();
					
			while (j<lineToParse.Length)
			{
				// Characters before an opening quote are discarded, since the field start moves
				// past the quote.
				i = j;

				//parsing out 1 field at a time
				for (;j<lineToParse.Length;j++)
				{
					if ((lineToParse[j]==_FieldDelimiter)&&(bQuoted==false))   { break; }

					if (lineToParse[j] == _TextQualifier) 
					{
						// Closing quote ends the field
						if (bQuoted)
						{
							bQuoted = false; 
							// After a closing quote, the rest of the field up to the next
							// delimiter is skipped by the loop below.
							break;    // Done pulling field
						}
						else 
						{
							// Found quote openning start at next char...
							i = j+1;
							bQuoted = true;
						}
					}
				}
				// Add the parsed parameter (or null string)
				_fieldList.Add(lineToParse.Substring(i, j - i));

				// Skips to just past the next delimiter; a line ending in a delimiter gets one
				// extra empty field, so "a," yields "a" and "".
				for (;j<lineToParse.Length;j++)
				{
					if (lineToParse[j]==_FieldDelimiter)
					{
						//skip the ,
						j++;

						// Check if the parser is done.
						if (j==lineToParse.Length) 
						{
							// Append one more null - last one was a ,
							_fieldList.Add("");
						}
						break;
					}
				}
			}

			// Copy the string array and return it to caller...
			string [] fldStringArray = new string[_fieldList.Count];
			_fieldList.CopyTo(fldStringArray);

			return fldStringArray;
		}
		#endregion
	}

	/// <summary>
	/// Regular expression based parser (slooow).
	/// </summary>
	public class CSVParserRegEx : ICSVParser
	{
		public CSVParserRegEx() 
		{
			ConfigurePattern();
		}

		#region Member Variables 
		private char			_fieldDelimiter = ',';
		private char			_textQualifier = '\"';
		private Regex			_regEx = null;
		#endregion 

		#region Private methods
		//
		// Given the field deliminator and text qualifier, 
		// create the regular expression that can parse them out.
		private void ConfigurePattern() 
		{
			// Matches a delimiter only when an even number of qualifiers follows it, that is,
			// outside quotes; the pattern is built again when either character changes.
			_regEx = new Regex(Regex.Escape(_fieldDelimiter.ToString()) + "(?=(" + "[^" + _textQualifier + "]*" + _textQualifier  + "[^" + _textQualifier + "]*" + _textQualifier  + ")*(?![^" + _textQualifier + "]*" + _textQualifier  + "))"); 
		}
		#endregion 

		#region Properties 
		public char FieldDelimiter 
		{
			get { return _fieldDelimiter; }
			set { _fieldDelimiter = value; ConfigurePattern(); }
		}
		public char TextQualifier
		{
			get { return _textQualifier; }
			set { _textQualifier = value; ConfigurePattern(); }
		}
		#endregion Properties

		#region Methods
		public IList ParseLine(string lineToParse) 
		{  
			// Delimiters outside quotes become backspace characters and the line is split on them;
			// quotes stay in the fields.
			return _regEx.Replace(lineToParse, '\b'.ToString()).Split('\b');
		}
		#endregion 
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
			TestCSVParser();
		}

		private static void TestCSVParser() 
		{
 			Console.WriteLine("***Start CSVParser testing...");
			ICSVParser csv = null;
			// Only the character parser is run, though the label says regular expression.
			for (int i=0; i<1; i++) 
			{
				if (i==0) 
				{
					Console.WriteLine("\tCSV Parser - Regular Expression");
					csv = new CSVParserByChar();
				}
				// Test building up...
				string testStr = '\"' + "ORG.UNIT.EAST.REGION"+ '\"' + ',' + '\"' + "Sample, Test User\'s Shop" + '\"' + ',' + '\"' + "TUSER" + '\"' + ',' + "24" + ',' + "32" + ',' + '\"' + "Sample Person" + '\"' + ',';
				string[] returnStrings = (string[])csv.ParseLine(testStr);
				for (int j=0; j<returnStrings.Length; j++) 
				{
					Console.WriteLine("\t\tString#{0}=[{1}]", j, returnStrings[j]);
				}
			}
			Console.WriteLine("***Stop CSVParser tests...");
			Console.WriteLine("");
		}
	}
}
