/*
 * Scans a directory tree in parallel on the thread pool to build one summary per directory. Run
 * walks the tree depth-first with an explicit stack, creating a DirectorySummary and a scanner for
 * each directory and queuing the scanner to ScannerProc. It then spins until every scanner reports
 * ScanCompleted, rolls up subtree totals and returns the list. Pool threads share msgDisplay with
 * Run.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Runtime.CompilerServices;
using BRABEVIO.WinDisk.FileSystemScanner;

namespace BRABEVIO.WinDisk.FileSystemTreeCollector
{
	// Multi-threaded file system scanner.
	public class FSTreeCollectorMT : IFSTreeCollector
	{
    	private bool _collectOwnerDetails = false;
		private MessageDisplayDelegate msgDisplay;

		/// <summary>
		/// This is the pool callback; it catches every exception so a failed scan is reported
		/// through msgDisplay rather than escaping on a pool thread.
		/// </summary>
		private void ScannerProc(object state)
		{
			try
			{
				IDirectoryScanner dirScanner = (IDirectoryScanner)state;
				dirScanner.Scan();
			}
			catch(Exception ex)
			{
				if (msgDisplay != null)
					msgDisplay(ex.Message);
			}
		}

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

		public void Run(string startPath, out IEnumerable dirDetails)
		{
			dirDetails = null;

			if (startPath.Length <= 0)
				throw new IOException("No path was specified.");

			// Trims one trailing backslash unless the second character is ':', so "\\srv\share\"
			// becomes "\\srv\share" while "C:\" keeps its root.
			if (startPath.EndsWith(@"\") && 
				startPath.Length >= 2 &&
				startPath[1] != ':')
			{
				startPath = startPath.Substring(0, startPath.Length - 1);
			}

			// A lone ASCII letter such as "d" becomes the drive "d:".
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
			ArrayList dirSummaryList = new ArrayList(1<<14);
			ArrayList dirScannerList = new ArrayList(1<<14);

			dirStack.Push(startPath);
			do
			{
				IDirectoryEnumerator dirEnum = new CIFSDirectoryEnumeratorAPI((string) dirStack.Pop());
				DirectorySummary dirSumm = new DirectorySummary();

				dirSumm.DirectoryName 		= dirEnum.DirectoryName;
				dirSumm.CollectOwnerDetails = _collectOwnerDetails;

				IDirectoryScanner dirScanner = new CIFSDirectoryScannerAPI(dirSumm);
				
				dirSummaryList.Add(dirSumm);
				dirScannerList.Add(dirScanner);

				try
				{
					foreach(string dirName in dirEnum.GetDirectoryNames())
						dirStack.Push(dirName);
				
					// Subdirectories are pushed before the scanner is queued, so if enumeration
					// throws, this directory's scanner is never queued.
					if (!ThreadPool.QueueUserWorkItem(new WaitCallback(this.ScannerProc), dirScanner))
						throw new Exception("MT Tree Collector: failed to add thread for scanner '" + dirScanner.DirectorySummaryReference.DirectoryName);
				}
				catch(Exception ex)
				{
					// Marking the scanner complete keeps the wait loop below from waiting forever
					// on a scan that never ran.
					dirScanner.ScanCompleted = true;

					if (msgDisplay != null)
						msgDisplay(ex.Message);
				}
			} while(dirStack.Count > 0);
			
			// wait for all scanners to complete.
			{
				bool atLeastOneScannerHasNotCompleted = true;
				// The loop makes repeated full passes, calling Sleep(0) for each unfinished
				// scanner, until one pass finds all of them complete; the rollup must not start
				// before that.
				do
				{
					atLeastOneScannerHasNotCompleted = false;
					for(int i = 0; i < dirSummaryList.Count; i++)
					{
						if (!((IDirectoryScanner)dirScannerList[i]).ScanCompleted)
						{
							atLeastOneScannerHasNotCompleted = true;
							Thread.Sleep(0);
						}
					}
				} while(atLeastOneScannerHasNotCompleted);

				DirectoryRollup rollup = new DirectoryRollup();
				rollup.Rollup(dirSummaryList);

				dirDetails = dirSummaryList;
			}
		}
	}
}
