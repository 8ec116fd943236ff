using System;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using BRABEVIO.WinDisk.FileSystemScanner;

namespace BRABEVIO.WinDisk.FileSystemTreeCollector
{
	// Single-threaded file system scanner.
	public class FSTreeCollectorST : IFSTreeCollector
	{
    	private bool _collectOwnerDetails = false;
		private MessageDisplayDelegate msgDisplay;

		public event MessageDisplayDelegate MessageDisplay
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{ 
				msgDisplay += value; 
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{ 
				msgDisplay -= value; 
			}
		}

		public bool CollectOwnerDetails
		{
			get
			{
				return _collectOwnerDetails;
			}
			set
			{
				_collectOwnerDetails = value;
			}
		}

		/// <summary>
		/// Scans each directory on the calling thread, reusing one scanner object by swapping its
		/// summary.
		/// </summary>
		public void Run(string startPath, out IEnumerable dirDetails)
		{
			dirDetails = null;

			if (startPath.Length <= 0)
				throw new IOException("No path was specified.");

			if (startPath.EndsWith(@"\") && 
					startPath.Length >= 2 && 
					startPath[1] != ':')
			{
				startPath = startPath.Substring(0, startPath.Length - 1);
			}

			if (startPath.Length == 1)
			{
				int idx = (int)startPath[0];
				if ((idx >= 65 && idx <= 90) || (idx >= 97 && idx <= 122))
					startPath += ":";
			}
			
			if (!Directory.Exists(startPath))
				throw new DirectoryNotFoundException(startPath);

			Stack dirStack = new Stack ();
			// ArrayLists are backed by simple arrays, so Add() is a fast operation
			// The ArrayList.ctor() will manage the CPU costs of expanding the list
			// as it exceeds the backing array size.  We must over-estimate this
			// effect, or else we risk out of memory problems (see bug #11644).
			ArrayList dirSummaryList = new ArrayList(1 << 14);
			IDirectoryScanner dirScanner = new CIFSDirectoryScannerAPI();

			dirStack.Push(startPath);
			do
			{
				IDirectoryEnumerator dirEnum = new CIFSDirectoryEnumeratorAPI((string) dirStack.Pop());

				DirectorySummary dirSumm = new DirectorySummary();

				dirSumm.DirectoryName = dirEnum.DirectoryName;
				dirSumm.CollectOwnerDetails = _collectOwnerDetails;

				dirScanner.DirectorySummaryReference = dirSumm;

				dirSummaryList.Add(dirSumm);

				try
				{
					// When the scan throws, subdirectories are not pushed, so that whole subtree
					// is skipped.
					dirScanner.Scan();

					try
					{
						foreach(string dirName in dirEnum.GetDirectoryNames())
							dirStack.Push(dirName);
					}
					catch(Exception ex)
					{
						if (msgDisplay != null)
							msgDisplay(ex.Message);
					}
				}
				catch(Exception ex)
				{
					if (msgDisplay != null)
						msgDisplay(ex.Message); // Alert caller of scan failure but continue.
				}
			} while(dirStack.Count > 0);

			{
				DirectoryRollup rollup = new DirectoryRollup();
				rollup.Rollup(dirSummaryList);

				dirDetails = dirSummaryList;
			}
		}
	}
}
