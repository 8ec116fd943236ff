using System;

namespace BRABEVIO.Common.IO.CSRParser
{
	/// <summary>
	/// Thrown by CSRRecord.ParseRecord when a count or resource field of a record cannot be read.
	/// </summary>
	public class CSRParserException : Exception
	{
		public CSRParserException(string message) : base(message)
		{
		}
	}
}
