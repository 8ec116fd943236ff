/*
 * Holds one event log record in a form shared by both readers. The file reader fills it from raw
 * Win32 records, the server reader copies it from System.Diagnostics entries, and handlers then
 * consume it.
 */
using System;

namespace SelveDex.EventLogItems
{
	internal class EventLogItem
	{
		#region Properties
		private string _category;
		private short _categoryNumber;
		private int _eventID;
		private string _machineName;
		private string[] _replacementStrings;
		private string _source;
		private DateTime _timeGenerated;
		private DateTime _timeWritten;
		private string _userName;

		public string Category 
		{ 
			get { return _category; }
			set { _category = value; }
		}

		public short CategoryNumber
		{
			get { return _categoryNumber; }
			set { _categoryNumber = value; }
		}
	

		/// <summary>
		/// Both readers keep only the low 16 bits of the raw ID here.
		/// </summary>
		public int EventID
		{
			get { return _eventID; }
			set { _eventID = value; }
		}

		public string MachineName
		{
			get { return _machineName; }
			set { _machineName = value; }
		}
	

		public string[] ReplacementStrings
		{
			get { return _replacementStrings; }
			set { _replacementStrings = value; }
		}
	
        /// <summary>
        /// Source that this event comes from.  
        /// </summary>
		public string Source
		{
			get { return _source; }
			set { _source = value; }
		}

		public DateTime TimeGenerated
        {
			get { return _timeGenerated; }
			set { _timeGenerated = value; }
		}

		public DateTime TimeWritten
		{
			get { return _timeWritten; }
			set { _timeWritten = value; }
		}

		/// <summary>
		/// Only the server reader sets this; items from the file reader leave it null.
		/// </summary>
		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		#endregion
	}
}
