/*
 * Collects per-file statistics for parsed usage records. A stats object holds the overall record
 * count, the earliest start and latest end date, and a collection keyed by record header in which
 * each distinct header keeps one entry with its own occurrence count.
 */
using System;
using System.Collections.Specialized; 

namespace BRABEVIO.Common.IO.CSRAnalyzer
{
	/// <summary>
	/// Summary description for CSRAnalyzerStat
	/// </summary>
	public class CSRAnalyzerRecord
	{
		#region Member variables 
		private string					_recordHeader = null;
		/// <summary>
		/// Starts at 1 so a freshly added entry already counts the record that created it; later
		/// records with the same header only increment it.
		/// </summary>
		private int						_numInstancesOfRecord = 1; 
		private CSRParser.CSRIdentifierCollection	_listIdentifiers = new CSRParser.CSRIdentifierCollection();   
		private CSRParser.CSRResourceCollection		_listResources = new CSRParser.CSRResourceCollection();
		#endregion 

		#region Property accessors
		public string RecordHeader
		{
			get { return _recordHeader; }
			set { _recordHeader = value; }
		}
		public int Count
		{
			get { return _numInstancesOfRecord; }
			set { _numInstancesOfRecord = value; }
		}
		public CSRParser.CSRIdentifierCollection Identifiers
		{
			get { return _listIdentifiers; }
			set { _listIdentifiers = value; }
		}
		public CSRParser.CSRResourceCollection Resources
		{
			get { return _listResources; }
			set { _listResources = value; }
		}
		#endregion 
	}

	/// <summary>
	/// Summary description for CSRAnalyzerRecordCollection.
	/// </summary>
	public class CSRAnalyzerRecordCollection : NameObjectCollectionBase 
	{
		/// <summary>
		/// Keys are record headers. Adding an entry whose header is already present keeps the
		/// stored entry, ignores the argument and bumps the stored count, so two adds with header
		/// "s390db2" leave one entry with Count 2.
		/// </summary>
		public void Add(CSRAnalyzerRecord csrInfo)
		{
			// Search the collection and see if this is already in our list
			CSRAnalyzerRecord tmpCsr = (CSRAnalyzerRecord)(BaseGet(csrInfo.RecordHeader));
			if (tmpCsr != null)
			{
				tmpCsr.Count++;
			}
			else
			{
				BaseAdd(csrInfo.RecordHeader, csrInfo);
			}
		}

		public void Clear()
		{
			while (Count > 0)
			{
				BaseRemoveAt(0);
			}
			BaseClear();
		}

		public CSRAnalyzerRecord Item(int idx)
		{
			return (CSRAnalyzerRecord)(BaseGet(idx));
		}

		public CSRAnalyzerRecord Item(string recordHeader)
		{
			return (CSRAnalyzerRecord)(BaseGet(recordHeader));
		}
	}

	/// <summary>
	/// Summary description for CSRAnalyzerStats.
	/// </summary>
	public class CSRAnalyzerStats
	{
		#region Member variables
		/// <summary>
		/// Start at the opposite extremes so any earlier start or later end replaces them; with no
		/// records the start stays after the end.
		/// </summary>
		private DateTime		_dateRangeStart = DateTime.MaxValue;
		private DateTime		_dateRangeEnd = DateTime.MinValue;
		private CSRAnalyzerRecordCollection	_records = new CSRAnalyzerRecordCollection();
		private int				_recordCount = 0;
		#endregion 

		#region Properties
		public DateTime DateRangeStart 
		{
			get { return _dateRangeStart; }
			set { _dateRangeStart = value; }
		}
		public DateTime DateRangeEnd 
		{
			get { return _dateRangeEnd; }
			set { _dateRangeEnd = value; }
		}
		public int RecordCount
		{
			get { return _recordCount; }
			set { _recordCount = value; }
		}
		public CSRAnalyzerRecordCollection Records
		{
			get { return _records; }
			set { _records = value; }
		}
		#endregion

		#region Methods
		//
		// Clear all the record information
		//
		// RETURN:  None 
		public void Clear()
		{
			_recordCount = 0;
			_records.Clear();
		}
		#endregion
	}
}
