using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BRABEVIO.WinDisk.FileSystemScanner
{
	/// <summary>
	///  The Win32FindFirst provides a convenient interface between Windows 
	///	API FindFirstFileW and the brabeVio infrastructure .NET FindData.
	/// </summary>
	internal sealed class Win32FindFirst
	{
		public const int FORMAT_MESSAGE_FROM_SYSTEM			= 0x00001000 ; 
		/// <summary>
		/// Cast to IntPtr, this has all bits set in both 32- and 64-bit processes, matching the
		/// handle the find functions return on failure.
		/// </summary>
		public const int INVALID_HANDLE_VALUE				=			   -1;
		public const uint ERROR_SUCCESS						=			    0;
		public const int ERROR_PROC_NOT_FOUND				=			  127;
		public const uint ERROR_NO_SYSTEM_RESOURCES			= 0x000005AA	;
		public const uint ERROR_ENVVAR_NOT_FOUND			= 0x000000CB	;
		public const uint ERROR_ACCESS_DENIED				= 0x00000005	;
		public const uint ERROR_NO_MORE_FILES				= 0x00000012	;

		public const uint FIND_FIRST_EX_CASE_SENSITIVE      = 0x00000001	;

		#region FindData

		/// <summary>
		/// File attributes are specific flags.
		/// </summary>
		[Flags]
		public enum FILE_ATTRIBUTE
		{
			READONLY = 1,
			HIDDEN = 2,
			SYSTEM = 4,
			DIRECTORY = 16,
			ARCHIVE = 32,
			NORMAL = 128,
			TEMPORARY = 256
		}

		public enum FINDEX_INFO_LEVELS
		{
			/// <summary>
			/// Members rely on default numbering from 0, which must match the native values, so new
			/// members go only at the end.
			/// </summary>
			FindExInfoStandard
		}

		public enum FINDEX_SEARCH_OPS
		{
			FindExSearchNameMatch,
			FindExSearchLimitToDirectories,
			FindExSearchLimitToDevices
		}

		/// <summary>
		/// This class is used to perform the [Out] FindFirstFileW 
		/// win32 function.
		/// The [StructLayout()] attribute ensures that the class instance attributes
		/// are contiguous in memory.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
			public class FindData
		{
			/// <summary>
			/// The attributes of the file found.  The attributes are specific flags.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] 
			public uint fileAttributes		= 0;

			/// <summary>
			/// The low 32-bits of the creation time.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] 
			public uint creationTime_lowDateTime	= 0;

			/// <summary>
			/// The high 32-bits of the creation time.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] 
			public uint creationTime_highDateTime	= 0;
			/// <summary>
			/// The low 32-bits of the last access time.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] 
			public uint lastAccessTime_lowDateTime	= 0;
			/// <summary>
			/// The high 32-bits of the last access time.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] 
			public uint lastAccessTime_highDateTime = 0;

			/// <summary>
			/// The low 32-bits of the last write time.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] 
			public uint lastWriteTime_lowDateTime	= 0;
			/// <summary>
			/// The high 32-bits of the last write time.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] 
			public uint lastWriteTime_highDateTime = 0;

			/// <summary>
			/// The high 32-bits of the file size.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] 
			public uint nFileSizeHigh = 0;
			/// <summary>
			/// The low 32-bits of the file size.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] 
			public uint nFileSizeLow	= 0;
			[MarshalAs(UnmanagedType.U4)] 
			public int dwReserved0	= 0;
			[MarshalAs(UnmanagedType.U4)] 
			public uint dwReserved1	= 0;

			/// <summary>
			/// Field order and sizes mirror the native find-data record and must not be rearranged.
			/// The string is read from the fixed-size character buffer up to its terminator.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)] 
			public string fileName = null;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=14)] 
			public string alternateFileName = null;
		}

		/// <summary>
		/// The Unicode entry point is what allows patterns with the \\?\ prefix to exceed MAX_PATH.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true, 
			 CharSet=CharSet.Unicode)]
		public static extern IntPtr FindFirstFileW(
			 string fileName,
			 [In][Out] Win32FindFirst.FindData findFileData
			 );

		[DllImport("Kernel32.dll", SetLastError=true, 
			CharSet=CharSet.Unicode)]
		public static extern 
		IntPtr FindFirstFileExW(
			string lpFileName,
			FINDEX_INFO_LEVELS fInfoLevelId,
			[In, Out] FindData lpFindFileData,
			FINDEX_SEARCH_OPS fSearchOp,
			string lpSearchFilter,
			uint dwAdditionalFlags);
		#endregion
		
		/// <summary>
		/// CharSet.Auto resolves to the W form on NT-based Windows, matching the Unicode handles
		/// opened above. Returns false at the end of the listing as well as on an error.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool FindNextFile(
			IntPtr hFindFile,
			[In, Out] Win32FindFirst.FindData findFileData
			);

		[DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool FindClose(
			IntPtr hFindFile
			);

		[DllImport("Kernel32", CharSet=CharSet.Auto)]
		public static extern int FormatMessage(
			int flags,
			IntPtr source,
			int messageId,
			int languageId,
			StringBuilder buffer,
			int size,
			IntPtr arguments
			);

		/// <summary>
		/// Simple convenience method to format Win32 messages.
		/// </summary>
		public static string Win32MessageFromRC(int rc)
		{
			// FormatMessage leaves the buffer empty when it has no text for the code, and the
			// check below turns that into a fixed message. System text usually ends with a line
			// break.
			StringBuilder sb = new StringBuilder(1024);
			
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
	}
}
