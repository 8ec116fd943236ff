using System.IO;
using SelveDex.EventLogReaders;
using SelveDex.EventLogItems;

namespace SelveDex.EventEntryHandlers
{
	/// <summary>
	/// Undefined is the default zero; ProcessLog reads nothing for it.
	/// </summary>
	public enum EVENTLOGTYPE
	{
		Undefined = 0,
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
