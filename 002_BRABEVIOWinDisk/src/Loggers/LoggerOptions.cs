/*
 * Holds the logging settings for a run: a level count, a size unit in bytes and a date range. The
 * defaults are one level, megabytes, and DateTime.MinValue for both dates; the setters store
 * values unchecked.
 */
using System;

namespace BRABEVIO.WinDisk.Loggers
{
	public class LoggerOptions
	{
		/// <summary>
		/// Each unit is 1024 times the one before: KB is 1024 bytes, MB is 1,048,576 and GB is
		/// 1,073,741,824.
		/// </summary>
		private const long UNITS_BYTES 	= 1;
		private const long UNITS_KB 	= UNITS_BYTES * 1024;
		private const long UNITS_MB 	= UNITS_KB * 1024;
		private const long UNITS_GB 	= UNITS_MB * 1024;

		private int  _numLevels = 1;
		private long _units		= UNITS_MB;
		private DateTime _dateStart	= DateTime.MinValue;
		private DateTime _dateEnd = DateTime.MinValue;

		public DateTime DateEnd
		{
			get
			{
				return _dateEnd;
			}
			set
			{
				_dateEnd = value;
			}
		}

		public DateTime DateStart
		{
			get
			{
				return _dateStart;
			}
			set
			{
				_dateStart = value;
			}
		}

		public int Levels
		{
			get
			{
				return _numLevels;
			}
			set
			{
				_numLevels = value;
			}
		}
		public long Units
		{
			get
			{
				return _units;
			}
			set
			{
				_units = value;
			}
		}
	}
} // namespace
