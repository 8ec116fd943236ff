using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BRABEVIO.WinDisk.FileSystemScanner
{
	/// <summary>
	/// CIFSDirectoryScannerAPI is a class for acquiring information 
	/// about all files in a single directory, and storing the results in 
	/// a DirectorySummary object.  It does not scan sub-directories.
	/// Information includes:
	///		Total file size
	///		Total file count
	///		Owner detail statistics (if chosen.)
	///	CIFSDirectoryScannerAPI is optimized to use Windows Win32 API, 
	/// FindFirstFile. 
	/// This allows easy access to all the data simply by 
	/// calling it's public methods.
	/// </summary>
	/// <exception cref="System.ArgumentNullException">
	/// The DirectorySummary referene not set.
	/// </exception>
	/// <exception cref="System.Exception">
	/// Win32 FindFirstFile or FindNextFile reported an error.
	/// </exception>
	internal sealed class CIFSDirectoryScannerAPI : IDirectoryScanner
	{
		private DirectorySummary _dirSummary = null;
		private bool _scanCompleted = false;

		/// <summary>
		/// CIFSDirectoryScannerAPI constructor.  Default.
		/// </summary>
		public CIFSDirectoryScannerAPI()
		{
		}

		/// <summary>
		/// CIFSDirectoryScannerAPI constructor.
		/// Sets the DirectorySummaryReference property.
		/// </summary>
		public CIFSDirectoryScannerAPI(DirectorySummary dirSummary)
		{
			_dirSummary = dirSummary;
		}

		/// <summary>
		/// References the DirectorySummary to be passed or returned 
		/// to caller.
		/// </summary>
		public DirectorySummary DirectorySummaryReference
		{
			get{return( _dirSummary  ) ;}
			set{ _dirSummary = value ;}
		}

		/// <summary>
		/// Returns true if the scan has completed, else false.
		/// </summary>
		public bool ScanCompleted
		{
			get{return(_scanCompleted);}
			set{_scanCompleted = value;}
		}

		/// <summary>
		/// Will scan a single directory and store the results in
		/// argument dirSummary.
		/// </summary>
		/// <param name="dirSummary">
		/// Pointer to a DirectorySummary, to contain scan results.
		/// </param>
		/// <remarks>
		/// dirSummary will NOT have the fields DirectoryName or 
		/// CollectOwnerDetails populated or changed.  DirectoryName and
		///	CollectOwnerDetails must be previously populated before calling
		/// this routine.
		/// </remarks>
		public void Scan(DirectorySummary dirSummary)
		{
			// Replaces any summary set earlier; the given instance is then filled in.
			_dirSummary = dirSummary;
			Scan();
		}

		/// <summary>
		/// Will scan the directory passed in DirectorySummaryReference.
		/// When Scan is completed the DirectorySummaryReference object will
		/// also be populated.
		/// </summary>
		public void Scan()
		{
			// Totals are gathered in locals and written only after the loop. A failed scan leaves
			// TotalFiles and TotalFileSize unchanged, and a repeated scan overwrites them rather
			// than adding.
			long tmpTotFiles = 0;
			long tmpTotFileSize = 0;

			StringBuilder dirSpec = new StringBuilder(1024);

			if (_dirSummary == null)
			{
				throw(new ArgumentNullException(
					"DirectorySummary referene not set."));
			}

			// Read once, so changing CollectOwnerDetails during the scan has no effect.
			bool useCollectOwnerDetails = _dirSummary.CollectOwnerDetails;

			IntPtr handle = (IntPtr)Win32FindFirst.INVALID_HANDLE_VALUE; 

			try
			{
				Win32FindFirst.FindData findFileData = 
					new Win32FindFirst.FindData();

				dirSpec.Length = 0;
				// Same path rule as the directory enumerator: names starting with a backslash are
				// used as given, others get \\?\. An empty DirectoryName throws here.
				if (_dirSummary.DirectoryName[0] == '\\')
				{
					dirSpec.Append(_dirSummary.DirectoryName + @"\*");
				}
				else
				{
					dirSpec.Append(@"\\?\" + _dirSummary.DirectoryName + @"\*");
				}

				handle = Win32FindFirst.FindFirstFileW(dirSpec.ToString(), findFileData);

				string nameDomain;
				string nameAccount;
				string nameComposite;
				OwnerDetail ownerDetail;

				if ( (IntPtr)Win32FindFirst.INVALID_HANDLE_VALUE == handle )
				{
					if ( Marshal.GetLastWin32Error() ==
						Win32FindFirst.ERROR_ACCESS_DENIED )
					{
						throw( new Exception("Access denied: '" + 
							_dirSummary.DirectoryName + "'"));
					}
					else
					{
						throw( new Exception("FindFirstFile failed in DirectoryScannerAPI: '" + 
							_dirSummary.DirectoryName + "', Win32 rc=" +
							Marshal.GetLastWin32Error().ToString() +
							": " +
							Win32FindFirst.Win32MessageFromRC(
							Marshal.GetLastWin32Error() )));
					}
				}

				do 
				{
					// Only non-directory entries are counted; ., .. and subdirectories are
					// skipped.
					if (	(uint)Win32FindFirst.FILE_ATTRIBUTE.DIRECTORY != 
						(findFileData.fileAttributes & 
						(uint)Win32FindFirst.FILE_ATTRIBUTE.DIRECTORY ) 
						)
					{
						tmpTotFiles++;
						// The uint high part is promoted to long before the multiply, so it cannot
						// wrap. Example: high 1 and low 5 give 4294967296 + 5 = 4294967301 bytes.
						tmpTotFileSize += 
							(findFileData.nFileSizeHigh * 4294967296L);
						tmpTotFileSize += findFileData.nFileSizeLow;

						if (useCollectOwnerDetails)
						{
							// When the file is busy the cache returns Unknown for both parts,
							// giving the key Unknown\Unknown.
							Win32SIDCache.GetSIDCache().DomainAndAccountFromFilename((_dirSummary.DirectoryName + @"\" + findFileData.fileName), 
								out nameDomain, out nameAccount);

							if (nameAccount == null)
							{
								nameComposite = "Unknown";
							}
							else if (nameDomain == null && nameDomain != "")
							{
								nameComposite = @"\" + nameAccount;
							}
							else
							{
								nameComposite = nameDomain + @"\" + nameAccount ;
							}

							// Keys are Domain\Account strings, and a missing key returns null, so
							// the entry is created the first time an owner is seen. Owner details
							// are updated in place, so they accumulate across scans and keep
							// partial counts after a failure.
							ownerDetail = (OwnerDetail)_dirSummary.OwnerDetails[nameComposite] ;

							if (ownerDetail == null)
							{
								ownerDetail = new OwnerDetail(nameDomain,
									nameAccount);
								_dirSummary.OwnerDetails.Add(nameComposite, 
									ownerDetail );
							}
							ownerDetail.TotalFiles++;
							ownerDetail.TotalFileSize +=
								(findFileData.nFileSizeHigh * 4294967296L) + 
								findFileData.nFileSizeLow;
						}
					}
				} while ( Win32FindFirst.FindNextFile( handle, findFileData ));

				// the search ends when no files are left; any other error is reported
				if ( Marshal.GetLastWin32Error() != Win32FindFirst.ERROR_NO_MORE_FILES )
					throw( new Exception("FindNextFile failed in DirectoryScannerAPI: " + 
						_dirSummary.DirectoryName + ", Win32 rc=" + Marshal.GetLastWin32Error().ToString()));
			}
			catch ( Exception e )
			{
				throw(e);
			}
			finally
			{
				if ( (IntPtr)Win32FindFirst.INVALID_HANDLE_VALUE != handle )
					Win32FindFirst.FindClose( handle );
				// Set even when the scan throws, so true means the scan ended, not that it
				// succeeded.
				_scanCompleted = true;
			}

			_dirSummary.TotalFiles = tmpTotFiles;
			_dirSummary.TotalFileSize = tmpTotFileSize;
		}
	}
}
