using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;

namespace BRABEVIO.WinDisk.FileSystemScanner
{
	/// <summary>
	/// CIFSDirectoryEnumeratorAPI is a class for enumerating all the children
	/// of a directory and store each directory entry's path in an array list.
	/// CIFSDirectoryEnumeratorAPI is optimized to use Windows Win32 API, 
	/// FindFirstFileEx (WinXP), and FindFirstFile (OlderOS). 
	/// This allows easy access to all the data simply by 
	/// calling it's public methods.
	/// </summary>
	/// <exception cref="System.Exception">
	/// Win32 FindFirstFileEx or FindNextFile reported an error.
	/// </exception>
	public class CIFSDirectoryEnumeratorAPI : 
		IDirectoryEnumerator
	{
		private string _directoryName = null;
		private ArrayList _dirList = null;

		/// <summary>
		/// CIFSDirectoryEnumeratorAPI default constructor.
		/// </summary>
		public CIFSDirectoryEnumeratorAPI()
		{
		}

		/// <summary>
		/// CIFSDirectoryEnumeratorAPI constructor.
		/// Sets the property DirectoryName = directoryName.
		/// </summary>
		public CIFSDirectoryEnumeratorAPI(string directoryName)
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
			// Reused buffer for the search pattern; 1024 is only the initial capacity, and longer
			// paths still fit.
			StringBuilder dirSpec = new StringBuilder(1024);


			// The list is built once, and later calls return the same list without searching
			// again; a search that failed is made again. A null DirectoryName returns null.
			if (_dirList == null && _directoryName != null)
			{
				_dirList = new ArrayList();

				// Starts as the invalid value so the finally block can tell whether a search
				// handle needs closing.
				IntPtr handle = (IntPtr)Win32FindFirst.INVALID_HANDLE_VALUE; 

				try
				{
					Win32FindFirst.FindData findFileData = 
						new Win32FindFirst.FindData();

					dirSpec.Length = 0;
					// An empty DirectoryName throws IndexOutOfRangeException here. Names starting
					// with a backslash, such as UNC paths, are used as given. Others get the \\?\
					// prefix, which lifts the MAX_PATH limit but requires an absolute path.
					// Example: C:\data becomes \\?\C:\data\*.
					if (_directoryName[0] == '\\')
					{
						dirSpec.Append(_directoryName + @"\*");
					}
					else
					{
						dirSpec.Append(@"\\?\" + _directoryName + @"\*");
					}

					handle = Win32FindFirst.FindFirstFileExW(dirSpec.ToString(), 
						Win32FindFirst.FINDEX_INFO_LEVELS.FindExInfoStandard,
						findFileData, 
						Win32FindFirst.FINDEX_SEARCH_OPS.FindExSearchLimitToDirectories, 
						null, 0);

					// Any failure of the extended call is retried with FindFirstFileW on the same
					// pattern; only a second failure is reported.
					if ((IntPtr)Win32FindFirst.INVALID_HANDLE_VALUE == handle )
					{
						// Since FindFirstFileExW is not availaible us use FindFirstFileW

						handle = Win32FindFirst.FindFirstFileW(dirSpec.ToString(), findFileData);

						if ( (IntPtr)Win32FindFirst.INVALID_HANDLE_VALUE == handle )
						{
							if ( Marshal.GetLastWin32Error() ==
								Win32FindFirst.ERROR_ACCESS_DENIED )
							{
								throw( new Exception("Directory access denied: " + 
									_directoryName));
							}
							else
							{
								throw( new Exception("FindFirstFileEx failed in DirectoryEnumeratorAPI: " + 
									_directoryName + ", Win32 rc=" +
									Marshal.GetLastWin32Error().ToString() +
									": " +
									Win32FindFirst.Win32MessageFromRC(
									Marshal.GetLastWin32Error() )));
							}
						}
					}

					do 
					{
						// The directory-only search is a hint the file system may ignore, so each
						// entry is still tested for the directory attribute.
						if ( (uint)Win32FindFirst.FILE_ATTRIBUTE.DIRECTORY ==
							(findFileData.fileAttributes & 
							(uint)Win32FindFirst.FILE_ATTRIBUTE.DIRECTORY )
							)
						{
							// The \* pattern also returns the . and .. entries.
							if ( findFileData.fileName != "." &&
								findFileData.fileName != "..")
							{
							// Paths are built from DirectoryName as given, without the \\?\
							// prefix.
							_dirList.Add(_directoryName + @"\" + 
								findFileData.fileName );
							}
						}

					} while ( Win32FindFirst.FindNextFile(handle, findFileData));

					// the search ends when no files are left; any other error is reported
					if ( Marshal.GetLastWin32Error() != Win32FindFirst.ERROR_NO_MORE_FILES )
						throw( new Exception("FindNextFile failed in DirectoryEnumeratorAPI: " + 
							_directoryName + ", Win32 rc=" + Marshal.GetLastWin32Error().ToString()));
				}
				catch ( Exception e )
				{
					_dirList = null;
					throw (e);
				}
				finally
				{
					if ( (IntPtr)Win32FindFirst.INVALID_HANDLE_VALUE != handle )
						Win32FindFirst.FindClose( handle );
				}
			}
			return ( _dirList );
		}
	}
}
