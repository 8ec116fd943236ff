using System;
using System.IO;

namespace BRABEVIO.WinDisk.FileSystemScanner
{
	/// <summary>
	/// CIFSDirectoryScannerNET is a class for acquiring information 
	/// about all files in a single directory, and storing the results in 
	/// a DirectorySummary object.  It does not scan sub-directories.
	/// Information includes:
	///		Total file size
	///		Total file count
	///		Owner detail statistics (if chosen.)
	/// CIFSDirectoryScannerNET is optimized to use codes .NET IO classes. 
	/// This allows easy access to all the data simply by 
	/// calling it's public methods.
	/// </summary>
	/// <exception cref="System.ArgumentNullException">
	/// The DirectorySummary referene not set.
	/// </exception>
	internal sealed class CIFSDirectoryScannerNET : IDirectoryScanner
	{
		private DirectorySummary _dirSummary = null;
		private bool _scanCompleted = false;

		/// <summary>
		/// CIFSDirectoryScannerNET constructor.  Default.
		/// </summary>
		public CIFSDirectoryScannerNET()
		{
		}

		/// <summary>
		/// CIFSDirectoryScannerNET constructor.
		/// Sets the DirectorySummaryReference property.
		/// </summary>
		public CIFSDirectoryScannerNET(DirectorySummary dirSummary)
		{
			_dirSummary = dirSummary;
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
		/// References the DirectorySummary to be passed or returned 
		/// to caller.
		/// </summary>
		public DirectorySummary DirectorySummaryReference
		{
			get{return( _dirSummary  ) ;}
			set{ _dirSummary = value ;}
		}


		// Implement the interface method.
		/// <summary>
		/// Will scan the directory passed in DirectorySummaryReference.
		/// When Scan is completed the DirectorySummaryReference object will
		/// also be populated.
		/// </summary>
		public void Scan()
		{
			if (_dirSummary == null)
			{
				throw(new ArgumentNullException(
					"DirectorySummary referene not set."));
			}
			try
			{
				DirectoryInfo directory = new DirectoryInfo(
					_dirSummary.DirectoryName);

				string nameDomain;
				string nameAccount;
				string nameComposite;
				OwnerDetail ownerDetail;

				// Go through the children of the directory
				foreach(FileInfo file in directory.GetFiles())
				{
					// Totals are added straight into the summary and never reset first. A second
					// scan on the same summary doubles them, and a failure leaves partial counts.
					// The API scanner overwrites instead.
					_dirSummary.TotalFiles++;
					// FileInfo.Length is already the full 64-bit size, so no high/low combining is
					// needed.
					_dirSummary.TotalFileSize += file.Length;

					if ( _dirSummary.CollectOwnerDetails )
					{
						// FullName from GetFiles is absolute and has no \\?\ prefix, unlike the
						// path the API scanner passes.
						Win32SIDCache.GetSIDCache().DomainAndAccountFromFilename(file.FullName, 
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

						// Same Domain\Account key scheme as the API scanner, so both scanners
						// group owners the same way.
						ownerDetail =(OwnerDetail)_dirSummary.OwnerDetails[nameComposite] ;

						if (ownerDetail == null)
						{
							ownerDetail = new OwnerDetail(nameDomain,nameAccount);
							_dirSummary.OwnerDetails.Add(nameComposite, 
									ownerDetail );
						}
						ownerDetail.TotalFiles++;
						ownerDetail.TotalFileSize += file.Length;
					}
				}
			}
			catch ( Exception e )
			{
				throw (e);
			}
			finally
			{
				// Set even on failure; it marks the end of the scan, not its success.
				_scanCompleted = true;
			}
		}
	}
}
