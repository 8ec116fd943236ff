using System;
using System.IO;
using System.Collections.Specialized;
using BRABEVIO.Common.Date;


namespace BRABEVIO.Common.Collectors
{
	/// <summary>
	/// CollectorParameters is a class containing the parameters used to invoke a BRABEVIO Collector. In any event a CollectorParameters object
	/// must always contain a CollectorDate, retention flag, feed and output folder.
	/// </summary>
	public class CollectorParameters
	{
		#region Private Number Fields 
		private DateTime _dateStart;
		private DateTime _dateEnd;
		#endregion Private Number Fields 

		#region Private String Fields 
		private string _feed = null;
		private string _instanceDescription = null;
		private string _instanceName = null;
		private string _logFileDate = null;
		private string _name = null;
		private string _outputFolder = null;
		#endregion Private String Fields 

		#region Fields 
		/// <summary>
		/// Keep is the default, so a parameter set that never names a retention keeps its source
		/// log.
		/// </summary>
		RetentionSetting _retention = CollectorParameters.RetentionSetting.Keep;
		/// <summary>
		/// Keys here may repeat: Add appends another value rather than replacing one.
		/// </summary>
		NameValueCollection _customParameters = new NameValueCollection();
		#endregion Fields 

		/// <summary>
		/// CollectorParameters consturctor takes no parameters. Once the CollectorParameters are created, make
		/// the appropriate calls to initialize them.
		/// </summary>
		public CollectorParameters()
		{
			// Until a date is parsed the range is today, 00:00:00 to 23:59:59, while LogFileDate
			// stays null.
			BRABEVIODate.GetDateRangeFromKeyword("RNDATE", out _dateStart, out _dateEnd);
		}


		#region Properties

		/// <summary>
		/// DateEnd property is the end of the date range of the events to collect.
		/// </summary>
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

		/// <summary>
		/// DateStart property is the start of the date range of the events to collect.
		/// </summary>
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


		/// <summary>
		/// Represents the name of the feed. If "SELF" is used for the collector feed 
		/// on the command line, this property will represent the name of the host on 
		/// which the collector ran.
		/// </summary>
		public string Feed
		{
			get
			{
				return _feed;
			}
			set
			{
				_feed = value;
			}
		}

		/// <summary>
		/// InstanceDescription represents the user-typed description specified for a BRABEVIO collector instance.
		/// </summary>
		public string InstanceDescription
		{
			get
			{
				return _instanceDescription;
			}
			set
			{
				_instanceDescription = value;
			}
		}

		/// <summary>
		/// InstanceName represents the user-typed name specified for a BRABEVIO collector instance.
		/// </summary>
		public string InstanceName
		{
			get
			{
				return _instanceName;
			}
			set
			{
				_instanceName = value;
			}
		}



		/// <summary>
		/// LogFileDate property. 
		/// </summary>
		public string LogFileDate
		{
			get
			{
				return _logFileDate;
			}
			set
			{
				_logFileDate = value;
			}
		}

		/// <summary>
		/// LogFileName property. Do not attempt to set this property explicitly. 
		/// </summary>
		public string LogFileName
		{
			get
			{
				// With OutputFolder "D:\OUT\" and Feed "HOST1" this gives "D:\OUT\HOST1\" +
				// LogFileDate + ".txt", inside the feed folder created during initialization.
				return OutputFolder + Feed + "\\" + LogFileDate + ".txt";
			}
		}

		/// <summary>
		/// Name property. The name of the collector being executed.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// OutputFolder property is an absolute path to a folder. 
		/// In general, this property should specify a UNC path.
		/// </summary>
		public string OutputFolder
		{
			get
			{
				return  _outputFolder;
			}
			set
			{
				// The value must not be null. A single trailing backslash is ensured, so "D:\OUT"
				// and "D:\OUT\" both store "D:\OUT\" and LogFileName can append the feed directly.
				_outputFolder = value;
				if (!_outputFolder.EndsWith(@"\"))
				{
					_outputFolder += @"\";
				}
			}
		}

		/// <summary>
		/// Retention property describes how the collected log file will be handled
		/// once collection has completed.
		/// </summary>
		public RetentionSetting Retention
		{
			get
			{
				return _retention;
			}
			set
			{
				_retention = value;
			}
		}

		/// <summary>
		/// CustomParameters is a key-value collection representing the common least-common-denominator of argument
		/// and argument value pair schemes between all collectors.  
		/// </summary>
		public NameValueCollection CustomParameters
		{
			get
			{
				return _customParameters;
			}
			set
			{
				_customParameters = value;
			}
		}


		#endregion Properties 

		#region Enum RetentionSetting

		/// <summary>
		/// The command line rejects anything but these two names, while the XML path maps every
		/// value other than DISCARD to Keep.
		/// </summary>
		public enum RetentionSetting
		{
			Keep,		// default option.
			Discard
		}
		#endregion Enum RetentionSetting

		#region methods

		private void InitializeOutputFolder()
		{

			if ((_outputFolder == null) || (_outputFolder.Length == 0) || _outputFolder.StartsWith("FTP://"))
			{
				return;	//we can't check out existance so just assume it exists
			}
			
			if (!Directory.Exists(_outputFolder))
			{
				throw new DirectoryNotFoundException("Output folder '" + _outputFolder + "' does not exist.");
			}

			string feedFolder = _outputFolder + _feed;
			if (!Directory.Exists(feedFolder))
			{
				Directory.CreateDirectory(feedFolder);
			}
		}


		#endregion methods
	}
}
