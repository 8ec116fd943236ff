using System;
using System.Collections;
using System.Runtime.InteropServices;


namespace BRABEVIO.WinDisk.FileSystemScanner
{
	/// <summary>
	/// The Win32SIDCache is a singlton class that will store in a local
	///	cache a previously looked up SID -> Domain\Account mapping.
	/// A second lookup of a SID previously looked up will result in a 
	/// cache hit improving performance.
	/// This class also provides support to map files to SIDs and NT 
	/// security accounts.
	/// </summary>
	/// <exception cref="System.Exception">
	/// An explanatory message is passed (as System.Exception.Message)
	/// for each exception raised.  See details.
	/// </exception>
	/// <requirement>
	/// The Administerator account will need to set policy to allow 
	/// SeBackupPrivilege privilege for the account running the application. 
	/// </requirement>
	public class Win32SIDCache
	{
		/// <summary>
		/// GetSIDCache returns the singleton instance of the cache.
		/// </summary>
		/// <returns></returns>
		public static Win32SIDCache GetSIDCache()
		{
			return _instance;
		}

		/// <summary>
		/// Created once when the type is first used; all callers share one cache.
		/// </summary>
		private static readonly Win32SIDCache _instance = new Win32SIDCache();


		/// <summary>
		/// Win32SIDCache private constructor for singleton.
		/// </summary>
		private Win32SIDCache()
		{

		}

		/// <summary>
		/// Each entry holds a file's security descriptor; searched linearly, so each lookup
		/// compares the owner SID with each cached descriptor's owner (one EqualSid call per entry).
		/// </summary>
		ArrayList _SIDEntries = new ArrayList();

		/// <summary>
		/// Will clear cached entries.
		/// </summary>
		public void Clear()
		{
			_SIDEntries.Clear();
		}

		/// <summary>
		/// Will map a file into the correct NT security domain\account.  Will load
		/// the cache with SID lookup info the first time called for a file ownered.
		/// </summary>
		/// <param name="fileName">
		/// Name of the file to be checked.
		/// </param>
		/// <param name="nameDomain">
		/// Output to the NT security domain of the ownership.
		/// </param>
		/// <param name="nameAccount">
		/// Output to the NT security account of the ownership.
		/// </param>
		public void DomainAndAccountFromFilename(string fileName, 
			out string nameDomain,
			out string nameAccount)
		{
			// Returned unchanged when the file is busy, so the caller sees Unknown for both parts.
			nameDomain = "Unknown";
			nameAccount = "Unknown";

			uint RealSizeNeeded = 0  ;
			IntPtr pSD = IntPtr.Zero ;
			Win32SID.GetFileSecurity( fileName, 
				Win32SID.SECURITY_INFORMATION.OWNER_SECURITY_INFORMATION,
				pSD, 
				RealSizeNeeded, 
				out RealSizeNeeded
				);

			// The size probe is expected to fail with ERROR_INSUFFICIENT_BUFFER. A sharing
			// violation returns the Unknown defaults, and any other error throws.
			if ( Marshal.GetLastWin32Error() != Win32SID.ERROR_INSUFFICIENT_BUFFER )
			{
				if (Marshal.GetLastWin32Error()==Win32SID.ERROR_SHARING_VIOLATION)
				{
					// File is busy; owner info is not collected.
					return;
				}
				else
				{
					throw(new Exception("Error getting buffer size for Win32 GetFileSecurity on file '" +
						fileName  +
						"', Error#" +
						Marshal.GetLastWin32Error().ToString() +
						": " +
						Win32SID.Win32MessageFromRC(
						Marshal.GetLastWin32Error() )));
				}
			}
			
			try
			{
				// This method owns pSD until it is handed to a cache entry; every other exit path
				// frees it.
				pSD = Win32SID.AllocGlobal( RealSizeNeeded );

				if ( !Win32SID.GetFileSecurity( fileName, 
					Win32SID.SECURITY_INFORMATION.OWNER_SECURITY_INFORMATION,
					pSD, 
					RealSizeNeeded, 
					out RealSizeNeeded
					) )
				{
					throw( new Exception("Unable to get SID for file '" + fileName + "'") );
				}

				// Get the owner SID, and compare it with each cached descriptor's owner
				IntPtr pSid         = IntPtr.Zero;
				IntPtr pEntrySid    = IntPtr.Zero;
				bool bSidDefaulted = false;

				if (!Win32SID.GetSecurityDescriptorOwner(pSD, out pSid, 
					out bSidDefaulted)) 
				{
					throw( new Exception("Error calling Win32 GetSecurityDescriptorOwner") );
				}      

				// Lookup SID.  Check validity of *pSid.
				foreach (Win32SIDEntry sidEntry in _SIDEntries)
				{
					// A matching owner returns the cached names without calling LookupAccountSid.
					if 	( sidEntry.SID != IntPtr.Zero && pSid != IntPtr.Zero &&
						Win32SID.GetSecurityDescriptorOwner(sidEntry.SID, out pEntrySid, out bSidDefaulted) &&
						Win32SID.EqualSid(pEntrySid, pSid) ) 
					{
						nameAccount = sidEntry.Account ;
						nameDomain = sidEntry.Domain;
						Win32SID.FreeGlobal(pSD);
						pSD = IntPtr.Zero ;
						return;
					}
				}
				// Not in cache: look the owner SID up

				// Call lookup account SID first, initially to get SIZEs
				uint cchName       = 0;
				uint cchDomainName = 0;

				Win32SID.SID_NAME_USE eUse		= 0;

				Win32SID.LookupAccountSid(  null, pSid, null, ref cchName,
					null, ref cchDomainName,
					out eUse );

				if ( Marshal.GetLastWin32Error() != Win32SID.ERROR_INSUFFICIENT_BUFFER )
				{
					throw( new Exception("Error get buffer size for Win32 LookupAccountSid" ) );
				}

				// Sized from the counts the probe call returned.
				char[] pDomainName = new char[cchDomainName] ;
				char[] pName       = new char[cchName];


				// **********
				// NOTE  If pName is too small LookupAccountSid will spend 3 seconds
				// trying to reformat the "Unknown" name. 
				// **********

				// Second one gets the info for real
				if ( !Win32SID.LookupAccountSid(
					null,           // Machine to lookup account on
					pSid,               // SID
					pName,           // buffer for account name
					ref cchName,           // size of account name buffer
					pDomainName,   // buffer for domain name
					ref cchDomainName,  // size of domain name buffer
					out eUse ) )
				{
					throw( new Exception("Error calling Win32 LookupAccountSid" ) );
				}

				// After success the counts exclude the terminator, so the strings hold only the
				// name. Example: a five-letter account leaves cchName at 5.
				nameDomain = new String( pDomainName, 0, (int)cchDomainName ) ;
				nameAccount = new String( pName, 0, (int)cchName ) ;

				// Empty account names are not cached, so files with such owners repeat the full
				// lookup every time.
				if (nameAccount != null && nameAccount != "")
				{
					// The entry takes over pSD, so it is not freed here.
					Win32SIDEntry nGroup = new Win32SIDEntry( pSD ,
						nameDomain, 
						nameAccount );
					_SIDEntries.Add(nGroup);
				}
				else 
				{
					// Free global is called by Win32SIDEntry destructor.
					Win32SID.FreeGlobal( pSD );
				}
			}
			catch (Exception e)
			{
				// Frees pSD on any failure after allocation; zeroing it keeps FreeGlobal from
				// seeing it twice.
				if ( pSD != IntPtr.Zero )
				{
					Win32SID.FreeGlobal( pSD ) ;
					pSD = IntPtr.Zero ;
				}
				throw(e);
			}
		}
	}
}
