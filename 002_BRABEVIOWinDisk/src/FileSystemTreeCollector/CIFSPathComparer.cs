using System;
using System.IO;
using System.Collections;
using BRABEVIO.WinDisk.FileSystemScanner;

namespace BRABEVIO.WinDisk.FileSystemTreeCollector
{
	/// Path comparer which sorts paths according to the alphabetical order of
	/// their directory names, which is how they appear in file system directories.  For
	/// example, by default, the path c:\my files would sort after than
	/// c:\myfiles, whereas this comparer ensures that it would sort before it.
	public class CIFSPathComparer : IComparer
	{
		public int Compare(object lhs, object rhs)
		{
			// Exact type match is required, so a subclass of DirectorySummary is rejected too.
			if (lhs.GetType() != typeof(DirectorySummary) ||
				rhs.GetType() != typeof(DirectorySummary) )
			{
				throw new InvalidOperationException("Both CIFS path arguments most be string for comparison.");
			}

			string lhsStr = ((DirectorySummary)lhs).DirectoryName + @"\";
			string rhsStr = ((DirectorySummary)rhs).DirectoryName + @"\";
			// Appending a backslash before comparing makes "c:\my files\" sort before
			// "c:\myfiles\", as the ordinal order puts space before 'f'; it keeps each parent
			// ahead of its children, and them together.
			return string.Compare(lhsStr, rhsStr, StringComparison.Ordinal);
		}
	}
}
