using System;
using System.Runtime.InteropServices;

namespace BRABEVIO.WinDisk.FileSystemScanner
{
	/// <summary>
	/// The Win32SID provides a translation to Win32 SID API system calls.
	/// </summary>
	internal sealed class Win32SID
	{
		public	const uint SUCCESS								= 0;
		public	const uint ERROR_SHARING_VIOLATION               = 32;
		public	const uint ERROR_INSUFFICIENT_BUFFER              = 122;
		public	const uint ERROR_NOT_ALL_ASSIGNED                 = 1300;
		public	const uint ERROR_NONE_MAPPED                      = 1332;
		public	const int TOKEN_ADJUST_PRIVILEGES = 32;
		public	const int TOKEN_QUERY = 8;
		public	const int SE_PRIVILEGE_ENABLED = 2;
		public	const string SE_RESTORE_NAME = "SeRestorePrivilege" ;
		public	const string SE_BACKUP_NAME = "SeBackupPrivilege" ;
		public	const string SE_DEBUG_NAME = "SeDebugPrivilege" ;
		public	const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

		[DllImport("advapi32.dll",  CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool OpenProcessToken(IntPtr ProcessHandle,
			int DesiredAccess, ref IntPtr tokenhandle);

		[DllImport("kernel32.dll",  CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr GetCurrentProcess();

		[DllImport("advapi32.dll",  CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool LookupPrivilegeValue(string lpsystemname,
			string lpname, ref Int64 lpLuid);

		/// <summary>
		/// Pack = 1 keeps Luid at offset 4, right after the count, as the native record lays it
		/// out. Natural Int64 alignment would insert 4 padding bytes and shift Luid and Attributes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TOKEN_PRIVILEGES_1LUID
		{
			public int PrivilegeCount;
			public Int64 Luid;
			public int Attributes;
		};

		/// <summary>
		/// BufferLength may be 0 because PreviousState is null, so no previous state is returned.
		/// </summary>
		[DllImport("advapi32.dll",  CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool AdjustTokenPrivileges(IntPtr TokenHandle,
			bool DisableAllPrivileges,
			ref TOKEN_PRIVILEGES_1LUID NewState,
			int BufferLength,
			IntPtr PreviousState,
			IntPtr ReturnLength);

		[DllImport("Advapi32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool EqualSid(
			IntPtr pSid1,
			IntPtr pSid2
			);

		[Flags]
		public enum SECURITY_INFORMATION : uint
		{
			OWNER_SECURITY_INFORMATION          = 0x00000001,
			GROUP_SECURITY_INFORMATION          = 0x00000002,
			DACL_SECURITY_INFORMATION           = 0x00000004,
			SACL_SECURITY_INFORMATION           = 0x00000008,
			PROTECTED_DACL_SECURITY_INFORMATION     = 0x80000000,
			PROTECTED_SACL_SECURITY_INFORMATION     = 0x40000000,
			UNPROTECTED_DACL_SECURITY_INFORMATION   = 0x20000000,
			UNPROTECTED_SACL_SECURITY_INFORMATION   = 0x10000000
		} 
		;
		/// <summary>
		/// Called first with a null buffer and zero length to learn the needed size, then again
		/// with a buffer of that size.
		/// </summary>
		[DllImport("Advapi32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool GetFileSecurity(
			string lpFileName,
			SECURITY_INFORMATION RequestedInformation,
			IntPtr pSecurityDescriptor,
			uint nLength,
			out uint lpnLengthNeeded
			);

		//
		//  SID_NAME_USE enum type
		//
		public enum SID_NAME_USE : uint
		{
			SidTypeUser = 1,
			SidTypeGroup,
			SidTypeDomain,
			SidTypeAlias,
			SidTypeWellKnownGroup,
			SidTypeDeletedAccount,
			SidTypeInvalid,
			SidTypeUnknown,
			SidTypeComputer
		}

		[DllImport("Advapi32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool GetSecurityDescriptorOwner(
			IntPtr pSecurityDescriptor,
			out IntPtr pOwner,
			out bool lpbOwnerDefaulted);
			
		/// <summary>
		/// Same two-call pattern: null buffers return the needed lengths in characters, including
		/// the terminator. After a successful call the counts exclude it.
		/// </summary>
		[DllImport("Advapi32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool LookupAccountSid(
			string lpSystemName,
			IntPtr Sid,
			[Out] char[] Name,
			ref uint cchName,
			[Out] char[] ReferencedDomainName,
			ref uint cchReferencedDomainName,
			out SID_NAME_USE peUse
			);

		[DllImport("Kernel32", CharSet=CharSet.Auto)]
		public static extern int FormatMessage(
			int flags,
			IntPtr source,
			int messageId,
			int languageId,
			System.Text.StringBuilder buffer,
			int size,
			IntPtr arguments
			);

		/// <summary>
		/// Same as in Win32FindFirst: an empty buffer means the system has no text for rc.
		/// </summary>
		public static string Win32MessageFromRC(int rc)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
			
			FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM,
				IntPtr.Zero,
				rc,
				0,
				sb,
				sb.Capacity,
				IntPtr.Zero);

			if (sb.Length == 0)
			{
				return("No system message available.");
			}
			else
			{
				return(sb.ToString());
			}
		}

		/// <summary>
		/// Will allocate a global memory pointer of size cbSize.
		/// This pointer will need to be freed with FreeGlobal.
		/// </summary>
		/// <param name="cbSize">
		/// The number of bytes to allocate.
		/// </param>
		/// <returns>
		/// A pointer to the requested memory size in bytes.
		/// </returns>
		public static IntPtr AllocGlobal(int cbSize)
		{
			return Marshal.AllocHGlobal(cbSize);
		}
		/// <summary>
		/// Will allocate a global memory pointer of size uint cbSize.
		/// This pointer will need to be freed with FreeGlobal.
		/// </summary>
		/// <param name="cbSize">
		/// The number of bytes to allocate.
		/// </param>
		/// <returns>
		/// A pointer to the requested memory size in bytes.
		/// </returns>
		public static IntPtr AllocGlobal(uint cbSize)
		{
			return Marshal.AllocHGlobal((int)cbSize);
		}
		/// <summary>
		/// Frees memory allocated by AllocGlobal.
		/// </summary>
		/// <param name="ptr">
		/// Pointer to memory to be freed.
		/// </param>
		public static void FreeGlobal(IntPtr ptr)
		{
			// Zero is ignored, so freeing and then zeroing a pointer makes a second call harmless.
			if (ptr.Equals(IntPtr.Zero))
				return;
			
			Marshal.FreeHGlobal(ptr);
		}
		/// <summary>
		/// Looks up the last Win32 error, creates or maps a HRESULT that equals the last 
		/// Win32 error and passes it to Marshal.ThrowExceptionForHR.
		/// </summary>
		public static void ThrowLastError()
		{
			// Meaningful only right after a call declared with SetLastError = true; any later
			// interop call can overwrite the code.
			Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
		}

		/// <summary>
		/// Switches SeBackupPrivilege on in the current process token. The account must already
		/// hold the privilege; this only enables it.
		/// </summary>
		public static void EnableBackupPrivilege(string machineName)
		{
			TOKEN_PRIVILEGES_1LUID tkp = new TOKEN_PRIVILEGES_1LUID();

			IntPtr hToken = IntPtr.Zero;
			if (!Win32SID.OpenProcessToken(Win32SID.GetCurrentProcess(),
				TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref hToken))
			{
				   throw(new Exception("OpenProcessToken failed in Win32SID, Win32 rc=" +
						Marshal.GetLastWin32Error().ToString() +
						": " +
						Win32SID.Win32MessageFromRC(
							Marshal.GetLastWin32Error() )));
			}

			//  set the first 32-bit 'variable'
			tkp.PrivilegeCount = 1;
			// One entry only, matching the single-LUID layout of TOKEN_PRIVILEGES_1LUID.
			tkp.Attributes = SE_PRIVILEGE_ENABLED;

			//  now issue the backup 'key'
			if (!Win32SID.LookupPrivilegeValue(null, SE_BACKUP_NAME,
				ref tkp.Luid))
			{
				throw(new Exception("LookupPrivilegeValue failed in Win32SID, Win32 rc=" +
	   				Marshal.GetLastWin32Error().ToString() +
					": " +
					Win32SID.Win32MessageFromRC(
					Marshal.GetLastWin32Error() )));
			}

			//  do NOT reset all privileges (DisableAll = false)
			if (!Win32SID.AdjustTokenPrivileges(hToken, false, ref tkp, 0, IntPtr.Zero,
				IntPtr.Zero))
			{
				throw(new Exception("AdjustTokenPrivileges failed in Win32SID, Win32 rc=" +
					Marshal.GetLastWin32Error().ToString() +
					": " +
					Win32SID.Win32MessageFromRC(
					Marshal.GetLastWin32Error() )));
			}

			// AdjustTokenPrivileges returns true even when the account lacks the privilege; this
			// last-error check is the only sign of that.
			if (Marshal.GetLastWin32Error() == ERROR_NOT_ALL_ASSIGNED)
			{
				throw(new Exception(
					"AdjustTokenPrivileges called failed to assign all privileges."));
			}
		}

	}
}
