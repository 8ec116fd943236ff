using System.IO;
using System.Collections;

namespace BRABEVIO.WinDisk.FileSystemScanner
{
	/// <summary>
	/// CIFSDirectoryEnumeratorNET is a class for enumerating all the children
	/// of a directory and store each directory entry's path in an array list.
	/// CIFSDirectoryEnumeratorNET is optimized to use .NET Directory API. 
	/// This allows easy access to all the data simply by 
	/// calling it's public methods.
	/// </summary>
	public class CIFSDirectoryEnumeratorNET : 
		IDirectoryEnumerator
	{
		private string _directoryName = null;
		private ArrayList _dirList = null;

		/// <summary>
		/// CIFSDirectoryEnumeratorNET default constructor.
		/// </summary>
		public CIFSDirectoryEnumeratorNET()
		{
		}

		/// <summary>
		/// CIFSDirectoryEnumeratorNET constructor.
		/// Sets the property DirectoryName = directoryName.
		/// </summary>
		public CIFSDirectoryEnumeratorNET(string directoryName)
		{
			_directoryName = directoryName;
		}

		/// <summary>
		/// The directory being enumerated.
		/// </summary>
		public string DirectoryName
		{
			get { return _directoryName; }
		}


		/// <summary>
		/// Will enumerate all children directories of DirectoryName.
		/// Any enumeration errors will cause routine to throw an except.
		/// </summary>
		/// <returns>
		/// A list (IEnumerable) containing all child directories.
		/// </returns>
		public IEnumerable GetDirectoryNames()
		{
			// Built once and cached; a null DirectoryName returns null. No \\?\ prefix is added,
			// unlike the API enumerator.
			if (_dirList == null && _directoryName != null)
			{
				_dirList = new ArrayList();

				DirectoryInfo directory = new DirectoryInfo(_directoryName);

				foreach(DirectoryInfo subDir in directory.GetDirectories())
				{
					// FullName is the normalized absolute path, so its form may differ from the
					// DirectoryName + "\" + name that the API enumerator builds.
					_dirList.Add(subDir.FullName);
				}
			}
			return ( _dirList );
		}
	}
}
