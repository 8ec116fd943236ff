using System.IO;
using SelveDex.EventLogReaders;
using SelveDex.EventLogItems;

namespace SelveDex.EventEntryHandlers
{
	/// <summary>
	/// Values start at 1, so a default zero matches neither member.
	/// </summary>
	public enum EVENTLOGTYPE
	{
		Server = 1,
		File = 2
	}

	/// <summary>
	/// Called with the number of records read so far and the total record count.
	/// </summary>
	public delegate void EventLogProcessorProgressDelegate(
		uint		recordsRead,
		uint		totalRecordCount
		);
}
