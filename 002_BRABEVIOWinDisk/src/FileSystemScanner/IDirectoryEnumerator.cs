/*
 * Lets a caller read a directory's name and list its subdirectory names.
 */
using System.Collections;

namespace BRABEVIO.WinDisk.FileSystemScanner
{
	public interface IDirectoryEnumerator
	{
		string DirectoryName
		{
			get;
		}
		IEnumerable GetDirectoryNames();
	}
}
