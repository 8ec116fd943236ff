/*
 * Declares a progress callback that takes records read and total records, and a reader contract
 * that exposes entries, machine, source and buffer size.
 */
namespace SelveDex.EventLogReaders
{
	public delegate void EventLogReadProgressDelegate(
		uint		recordsRead,
		uint		totalRecords
		);

	interface IEventLogReader
	{
		EventLogItems.EventLogItemList Entries
		{
			get;
		}

		string MachineName
		{
			get;
			set;
		}

		string SourceName
		{
			get;
			set;
		}

		uint BufferSize
		{
			get;
			set;
		}

		EventLogReadProgressDelegate ReadProgress
		{
			get;
			set;
		}
	}
}
