/*
 * Lets a caller run a scan that fills a DirectorySummary and track whether it has completed.
 */
namespace BRABEVIO.WinDisk.FileSystemScanner
{
	internal interface IDirectoryScanner
	{
		bool ScanCompleted
		{
			get;
			set;
		}
		DirectorySummary DirectorySummaryReference
		{
			get;
			set;
		}
		void Scan();
	}
}
