/*
 * Defines the contract for the single- and multi-threaded tree collectors, which the runner
 * chooses between for each path.
 */
using System.Collections;

namespace BRABEVIO.WinDisk.FileSystemTreeCollector
{
	public delegate void MessageDisplayDelegate(string msg);

	internal interface IFSTreeCollector
	{
		event MessageDisplayDelegate MessageDisplay;
		bool CollectOwnerDetails
		{
			get;
			set;
		}
		void Run(string startPath, out IEnumerable dirDetails);
	}
}
