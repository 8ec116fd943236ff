using System;
using System.Collections;


namespace BRABEVIO.WinDisk.FileSystemScanner
{
	/// <summary>
	/// The DirectorySummary contains information about a directory's files,
	/// including total file count.
	///	If CollectOwnerDetails is set to true the DirectorySummary class will contain
	///	a list of owner account detail.
	///	Only named directories are included in TotalFilesSubtree and TotalFileSizeSubtree.
	/// </summary>
	public class DirectorySummary : IComparable
	{
		private bool _collectOwnerDetails = false;
		private string _directoryName = null;
		private Hashtable _ownerDetailList = new Hashtable();
		private long _totalFileCount = 0;
		/// <summary>
		/// Neither scanner writes the subtree totals; they hold whatever callers assign.
		/// </summary>
		private long _totalFileCountSubtree = 0;
		private long _totalFileSize =0;
		private long _totalFileSizeSubtree = 0;

		/// <summary>
		/// Causes all properties to be set to their runtime defaults.
		/// </summary>
		public void Clear()
		{
			_collectOwnerDetails = false;
			_directoryName = null;
			// A new table is created rather than the old one emptied, so a reference taken earlier
			// through OwnerDetails keeps its entries.
			_ownerDetailList = new Hashtable();
			_totalFileCount = 0;
			_totalFileCountSubtree = 0;
			_totalFileSize =0;
			_totalFileSizeSubtree = 0;
		}

		/// <summary>
		/// Compare this DirectorySummary to supplied DirectorySummary object. Interface from IComparable.
		/// </summary>
		/// <returns>
		/// 1:  This DirectorySummary is greater than obj
		///	0:	This DirectorySummary equals obj
		/// -1: This DirectorySummary is less than obj.
		/// </returns>
		public int CompareTo(object obj)
		{
		
			if (obj == null) 
			{
				// Null sorts before any summary.
				return 1;
			}

			// The same instance is always equal.
			if (object.ReferenceEquals(this, obj)) 
			{
				return 0;
			}

			DirectorySummary dirSummary = obj as DirectorySummary;

			if (dirSummary == null)
			{
				// Any object that is not a DirectorySummary makes this summary sort before it.
				return -1;
			}

			// Ordered by directory name with culture-sensitive string.Compare; a null name sorts
			// before any non-null one, and equal names compare as 0.
			return string.Compare(this._directoryName, dirSummary.DirectoryName);
		}
		public bool CollectOwnerDetails
		{
			get { return _collectOwnerDetails;}
			set { _collectOwnerDetails = value;}
		}

		/// <summary>
		/// The name of the directory for selected properties.
		/// </summary>
		public string DirectoryName
		{
			get{ return(_directoryName);}
			set{ _directoryName = value ;}
		}

		public string LowestDirectoryName
		{
			get
			{
				if (_directoryName == null)
					return null;
				
				// Example: C:\data\logs gives logs. A name ending in a backslash, like C:\, gives
				// an empty string, and a name with no backslash is returned whole.
				int backslashIndex = _directoryName.LastIndexOf(@"\");
				if (backslashIndex < 0) 
					return _directoryName;

				return _directoryName.Substring(backslashIndex+1,_directoryName.Length - (backslashIndex+1));
			}
		}

		/// <summary>
		/// Contains a hashtable of OwnerDetail objects.
		/// </summary>
		public Hashtable OwnerDetails
		{
			get{return(_ownerDetailList);}
			set{_ownerDetailList = value ; }
		}

		/// <summary>
		/// Contains the count of the total number of files in a directory.
		/// </summary>
		public long TotalFiles
		{
			get{return(_totalFileCount);}
			set{_totalFileCount = value ; }
		}

		/// <summary>
		/// Contains the count of the total number of files in a directory subtree.
		/// Only named directories are included!
		/// </summary>
		public long TotalFilesSubtree
		{
			get{return(_totalFileCountSubtree);}
			set{_totalFileCountSubtree = value ; }
		}
		/// <summary>
		/// Contains the total size in bytes of all the files.
		/// </summary>
		public long TotalFileSize
		{
			get{return(_totalFileSize);}
			set{_totalFileSize = value ; }
		}

		/// <summary>
		/// Contains the total size in bytes of all the files in the directory subtree.
		/// Only named directories are included!
		/// </summary>
		public long TotalFileSizeSubtree
		{
			get{return(_totalFileSizeSubtree);}
			set{_totalFileSizeSubtree = value ; }
		}


	}
}
