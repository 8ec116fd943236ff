/*
 * Fills in each directory's subtree totals by adding the file counts and sizes of all its
 * descendants in a list of DirectorySummary entries. Rollup relies on sorting to keep each
 * directory's descendants together, while RollupOld checks every later entry.
 */
using System;
using System.Collections;
using BRABEVIO.WinDisk.FileSystemScanner;


namespace BRABEVIO.WinDisk.FileSystemTreeCollector
{
	public class DirectoryRollup 
	{
		public void Rollup(ArrayList dirList)
		{
			// sort the List (Array) objects in this ArrayList,
			// using the CIFSPathComparer.
			dirList.Sort(new CIFSPathComparer());

			// After the sort, all paths that start with a parent's name plus "\" form one run
			// directly after that parent, e.g. C:\a, C:\a\b, C:\a\b\c; C:\ab then ends the run.
			for(int ndx = 0; ndx < dirList.Count; ndx++)
			{
				DirectorySummary dirSumm = (DirectorySummary)dirList[ndx];
				string parentPath = dirSumm.DirectoryName + @"\";

				for(int i = ndx + 1; i < dirList.Count; i++)
				{
					DirectorySummary childLevel = (DirectorySummary)dirList[i];
					if (!childLevel.DirectoryName.StartsWith(parentPath))
						break;

					// Only a child's own totals are added, not its subtree totals, so each file is
					// counted once for each ancestor.
					dirSumm.TotalFilesSubtree 	 += childLevel.TotalFiles;
					dirSumm.TotalFileSizeSubtree += childLevel.TotalFileSize;
				}
			}
		}

		// Yikes -- this algorithm is O(n^2).
		public void RollupOld(ArrayList dirList)
		{
			Console.WriteLine("rollup: sort start");
			dirList.Sort();
			Console.WriteLine("rollup: sort stop");

			Console.WriteLine("rollup: start");
			for(int ndx = 0; ndx < dirList.Count; ndx++)
			{
				DirectorySummary dirSumm = (DirectorySummary)dirList[ndx];
				string parentPath = dirSumm.DirectoryName + @"\";
				for(int i = ndx + 1; i < dirList.Count; i++)
				{
					DirectorySummary childLevel = (DirectorySummary)dirList[i];
					if(childLevel.DirectoryName.StartsWith(parentPath))
					{
						dirSumm.TotalFilesSubtree 	 += childLevel.TotalFiles;
						dirSumm.TotalFileSizeSubtree += childLevel.TotalFileSize;
					}
				}
			}
			Console.WriteLine("rollup: stop");
		}
	} // class
} // namespace
