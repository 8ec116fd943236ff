using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using BRABEVIO.Common.Date;


namespace BRABEVIO.Common.Collectors
{
	public class CollectorParametersInitializer
	{
		#region Static variables
		private static readonly int STANDARD_ARGUMENT_COUNT = 4;	// Logdate, retention, feed, outputfolder

		#endregion Static variables

		#region Static methods
		/// <summary>
		/// Initializes the required input parameters (LogDate, Feed, ...).
		/// </summary>
		public static CollectorParametersCollection InitializeFromCommandLine(string[] cmdLineArgs)
		{
			CollectorParametersCollection cpc = new CollectorParametersCollection();
			CollectorParameters cp = new CollectorParameters();

			// Checked before any argument is read, so positions 0 to 3 below always exist; further
			// arguments become custom parameters.
			if (cmdLineArgs.Length < CollectorParametersInitializer.STANDARD_ARGUMENT_COUNT)
			{
				throw new ArgumentException("Expected at least "  + CollectorParametersInitializer.STANDARD_ARGUMENT_COUNT + " parameters.");
			}

			cp.Name = Process.GetCurrentProcess().ProcessName;

			//parse logfile date param
			if (BRABEVIODate.IsValidKeyword(cmdLineArgs[0]))
			{
				//we're rocking from standard-time to standard-time.
				DateTime dateStart;
				DateTime dateEnd;
				BRABEVIODate.GetDateRangeFromKeyword(cmdLineArgs[0], out dateStart, out dateEnd);
				cp.DateStart = dateStart;
				cp.DateEnd = dateEnd;
				// The file date is the range end, so PREWEK names the log after last week's
				// Saturday and CURMON after this month's last day.
				cp.LogFileDate = String.Format("{0:yyyyMMdd}",dateEnd);
			}
			else
			{
				// we're rocking from US time to standard-time.
				CultureInfo enUs = new CultureInfo("en-US"); 
				try
				{
					// A literal yyyyMMdd covers the whole day, 00:00:00 to 23:59:59; any parse
					// failure is reported as an invalid log file date.
					cp.DateStart = DateTime.ParseExact(cmdLineArgs[0] + " 00:00:00", "yyyyMMdd HH:mm:ss", enUs);
					cp.DateEnd = DateTime.ParseExact(cmdLineArgs[0] + " 23:59:59", "yyyyMMdd HH:mm:ss", enUs);
				}
				catch 
				{
					throw new ArgumentException("'" + cmdLineArgs[0] + "' is not a valid log file date. A log file date must be a BRABEVIO date keyword or a date literal in YYYYMMDD format. ");
				}
				cp.LogFileDate = cmdLineArgs[0];
			}

			//parse retention parameter
			if (cmdLineArgs[1].ToUpper() == "KEEP")
			{
				cp.Retention = CollectorParameters.RetentionSetting.Keep;
			}
			else if (cmdLineArgs[1].ToUpper() == "DISCARD")
			{
				cp.Retention = CollectorParameters.RetentionSetting.Discard;
			}
			else
			{
				throw new ArgumentException("'" + cmdLineArgs[1] + "' is not a valid retention flag. Retention flag value must be either KEEP or DISCARD. ");
			}

			// parse Feed param
			cp.Feed = cmdLineArgs[2];
			// SELF matches in any casing and is replaced by this host's name before the feed
			// folder is created.
			if (cp.Feed.ToUpper() == "SELF")
			{
				cp.Feed = System.Environment.MachineName;
			}

			// parse Output folder param
			cp.OutputFolder = cmdLineArgs[3].ToUpper();
			if (! cp.OutputFolder.EndsWith(@"\"))
			{
				cp.OutputFolder += "\\";
			}

			// Error checking on output folder if it's specified.
			InitializeOutputFolder(cp.OutputFolder, cp.Feed);


			//Collector-specific parameters
			// parse the rest of the parameters
			int i=0;
			for (int j = CollectorParametersInitializer.STANDARD_ARGUMENT_COUNT; j<cmdLineArgs.Length; ++j)
			{
				// Keys follow position after the fourth argument: the fifth becomes Parameter0,
				// the sixth Parameter1.
				cp.CustomParameters.Add(("Parameter" + i.ToString()), cmdLineArgs[j]);
				++i;
			}

			cpc.Add(cp);
			return cpc;
			
		}

		public static CollectorParametersCollection InitializeFromXML(string[] cmdLineArgs)
		{
			CollectorParametersCollection cpc = new CollectorParametersCollection();

			//
			// Process the command line arguments.
			//
			string xmlFilename = null;
			string collectorName = null;
			string collectorInstanceName = null;
			bool collectorInFile = false;

			//check CL args
			if (cmdLineArgs.Length < 2)
			{
				throw new ArgumentException("Expected at least 2 parameters: the name of the XML configuration file and the name of the collector.");
			}

			xmlFilename = cmdLineArgs[0];
			collectorName = cmdLineArgs[1].ToUpper();
	

			// A third argument narrows the run to one instance; without it every active instance
			// of the collector is returned.
			if (cmdLineArgs.Length >= 3)
			{
				collectorInstanceName = cmdLineArgs[2].ToUpper();
			}


			// 
			// Open the XML config file.
			// 
			XmlDocument doc = new XmlDocument();
			try
			{
				// Any load or parse failure is rethrown as a plain Exception carrying only the
				// original message.
				doc.Load(xmlFilename);
			}
			catch (Exception e)
			{
				throw new Exception("Unable to load configuration file: " + e.Message);
			}


			// 
			// Look for the specified collector entry or entries.
			// 

			// 
			// First find all of the collector nodes in the config file.
			// 
			XmlNodeList collectors = doc.SelectNodes("/BRABEVIOCollectors/Collectors/Collector");
			if (collectors.Count == 0)
			{
				throw new Exception("No collector configurations found in '" + xmlFilename + "'");
			}

			// 
			// Loop through all found collector name attripbutes one at a time 
			// and match against the specified collector name.
			// 
			foreach(XmlNode collector in collectors)
			{
				if (collector.Attributes["name"].Value.ToUpper() == collectorName)
				{
					//
					// A collector entry with the specified name is found.
					//
					collectorInFile = true; //found a collector of the right name

					//
					// Now determine if the collector instance is active, if it's
					// not the active attribute will be set to false.
					//

					bool isActive = true;
					try
					{
						// The attribute lookup is case-sensitive. A missing Active attribute lands
						// in the catch and counts as active; any value but YES or TRUE disables
						// the entry.
						string active = collector.Attributes["Active"].Value.ToUpper();
						isActive = (active == "YES" || active == "TRUE");
					}
					catch
					{
						isActive = true;
					}



					// Only use it if it's active...
					if (isActive)
					{
						CollectorParameters cp = new CollectorParameters();
						// Null, empty, ALL or * selects every active instance and the loop goes
						// on; a named instance returns at its first match, so later duplicates are
						// ignored.
						if (collectorInstanceName == null || collectorInstanceName.Length == 0 || collectorInstanceName.ToUpper() == "ALL" || collectorInstanceName == "*")
						{
							//we have atleast on active collector  
							ParseCollectorNode(cp, collector);
							cpc.Add(cp);
							//it's all of them, so keep looking with the loop instead of breaking;
						}
						else if (collector.Attributes["instanceName"].Value.ToUpper() == collectorInstanceName)
						{
							//The matching collector instance name was found
							ParseCollectorNode(cp, collector);
							cpc.Add(cp);
							return cpc;
						}
					}
				}
			}
			if (cpc.Count == 0)
			{
				// Any collector with the requested name, even inactive or with another instance
				// name, leads to this message rather than not-found.
				if (collectorInFile)
				{
					throw new Exception("There are no active instances of collector " + 
						collectorName + " in configuration file '" + 
						xmlFilename + "'");
				}
				else
				{
					string errMessage = "Collector configuration not found: ";
					errMessage += "\n\tConfiguration file: '" + xmlFilename + "': ";
					errMessage += "\n\tCollector Name: " + collectorName;
					errMessage += "\n\tInstance Name: ";
					if (collectorInstanceName == null || collectorInstanceName.Length == 0)
					{
						errMessage += "not specified";
					}
					else
					{
						errMessage += collectorInstanceName;
					}
					throw new Exception(errMessage);
				}
			}
			
			return cpc;
		}


		/// <summary>
		/// This static method provides some common initialization which is
		/// necessary for most RX/FTP parameter initialization methods, but
		/// not for the XML scenario as the output folders are relative to
		/// each collector instance under the XML-based scenario.
		/// </summary>
		private static void InitializeOutputFolder(string outputFolderName, string feed)
		{
			if ((outputFolderName == null) || (outputFolderName.Length == 0) || outputFolderName.StartsWith("FTP://"))
			{
				return; //we can't check out existance so just assume it exists
			}

			if (!Directory.Exists(outputFolderName))
			{
				throw new DirectoryNotFoundException("Output folder '" + outputFolderName + "' does not exist.");
			}

			string feedFolder = outputFolderName + feed;
			if (!Directory.Exists(feedFolder))
			{
				Directory.CreateDirectory(feedFolder);
			}
		}

		private static void ParseCollectorNode(CollectorParameters cp, XmlNode collectorNode)
		{
			foreach(XmlAttribute attr in collectorNode.Attributes)
			{
				// Every attribute on the collector element must be one of these four, in any
				// casing; any other aborts the load.
				switch(attr.Name.ToUpper())
				{
					case "ACTIVE":
						break;
					case "INSTANCEDESCRIPTION":
						cp.InstanceDescription = attr.Value;
						break;
					case "INSTANCENAME":
						cp.InstanceName = attr.Value;
						break;
					case "NAME":
						cp.Name = attr.Value;
						break;
					default :
						//this shouldnt' get hit...
						throw new Exception("Unknown collector attribute '" + attr.Name + "'.");
				}
			}

			if (collectorNode.ChildNodes.Count > 0)
			{
				// Parameters come only from the children of the collector's first child node; each
				// must be an element with exactly two attributes, name and value, or it is
				// skipped.
				foreach (XmlNode paramnode in collectorNode.ChildNodes[0].ChildNodes)
				{
					if ((paramnode.NodeType == XmlNodeType.Element) && (paramnode.Attributes.Count == 2))
					{
						string paramName = paramnode.Attributes["name"].Value;
						string paramValue = paramnode.Attributes["value"].Value;
						switch (paramName.ToUpper())
						{
							case "FEED":
								cp.Feed = paramValue;
								break;
							case "LOGFILEDATE" :
							case "LOGDATE"	:
								//Do the Date Parsing....
								if (BRABEVIODate.IsValidKeyword(paramValue))
								{
									//we're right at standard time
									DateTime dateStart;
									DateTime dateEnd;
									BRABEVIODate.GetDateRangeFromKeyword(paramValue, out dateStart, out dateEnd);
									cp.DateStart = dateStart;
									cp.DateEnd = dateEnd;
									cp.LogFileDate = String.Format("{0:yyyyMMdd}",dateEnd);
								}
								else
								{
									//we gotta move from us-time to standard time
									CultureInfo enUs = new CultureInfo("en-US"); 
									try
									{
										cp.DateStart = DateTime.ParseExact(paramValue + " 00:00:00", "yyyyMMdd HH:mm:ss", enUs);
										cp.DateEnd = DateTime.ParseExact(paramValue + " 23:59:59", "yyyyMMdd HH:mm:ss", enUs);
										cp.LogFileDate = paramValue;
									}
									catch 
									{
										throw new ArgumentException("'" + paramValue + "' is not a valid log file date. A log file date must be a BRABEVIO date keyword or a date literal in YYYYMMDD format. ");
									}
								}
								break;
							case "OUTPUTFOLDER" :
								cp.OutputFolder = paramValue;
								break;
							case "RETENTION" :
								if (paramValue.ToUpper() == "DISCARD")
								{
									cp.Retention = CollectorParameters.RetentionSetting.Discard;
								}
								else
								{
									cp.Retention = CollectorParameters.RetentionSetting.Keep;
								}
								break;

							default :
								// Unrecognized names become custom parameters; a repeated name
								// adds a second value under the same key.
								cp.CustomParameters.Add(paramName, paramValue);
								break;
						}
					}
				}
			}

			// These three must come from the parameters; the constructor's default date range does
			// not count, since LogFileDate stays null.
			if (cp.LogFileDate == null || cp.LogFileDate.Length == 0)
			{
				throw new Exception("Log file date not specified.");
			}

			if (cp.Feed == null || cp.Feed.Length == 0)
			{
				throw new Exception("Feed not specified.");
			}

			if (cp.OutputFolder == null || cp.OutputFolder.Length == 0)
			{
				throw new Exception("Output Folder not specified.");
			}
			//make sure that the outputfolder directory exists
			InitializeOutputFolder(cp.OutputFolder, cp.Feed);
		}

		#endregion Static methods
	}
}
