/*
 * Prints, for each BRABEVIO date keyword, the start and end times BRABEVIODate resolves it to, in
 * yyyyMMdd HH:mm:ss form. Nothing is compared against expected values, and results follow
 * DateTime.Now, so the output must be checked by eye against the run date.
 */
using System;
using System.Runtime.CompilerServices;
using BRABEVIO.Common.Collections;

namespace BRABEVIO.Common.Date
{
	/// <summary>Provides Unit Tests for the static methods implemented in the BRABEVIODate class. </summary>
	public class UnitTest
	{


		public static void Main()
		{
			TestKeywords();
		}

		private static void TestKeywords()
		{
			Console.WriteLine("***Start KEYWORD tests...");
			// Only the ** form of each keyword is exercised; the plain forms and RUNDATE take the
			// same switch cases in BRABEVIODate.
			Console.WriteLine(String.Format("RNDATE = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**RNDATE").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**RNDATE").ToString("yyyyMMdd HH:mm:ss")));
			Console.WriteLine(String.Format("CURDAY = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**CURDAY").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**CURDAY").ToString("yyyyMMdd HH:mm:ss")));
			// On a Wednesday (DayOfWeek 3), CURWEK runs from the Sunday three days earlier at
			// 00:00:00 to the Saturday three days later at 23:59:59.
			Console.WriteLine(String.Format("CURWEK = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**CURWEK").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**CURWEK").ToString("yyyyMMdd HH:mm:ss")));
			Console.WriteLine(String.Format("CURMON = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**CURMON").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**CURMON").ToString("yyyyMMdd HH:mm:ss")));
			Console.WriteLine(String.Format("PREDAY = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**PREDAY").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**PREDAY").ToString("yyyyMMdd HH:mm:ss")));
			// On that Wednesday, PREWEK spans the Sunday ten days back (3 + 7) to the Saturday
			// four days back.
			Console.WriteLine(String.Format("PREWEK = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**PREWEK").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**PREWEK").ToString("yyyyMMdd HH:mm:ss")));
			// Run in March, PREMON starts February 1 and ends February 28 or 29, since DaysInMonth
			// is taken for the previous month.
			Console.WriteLine(String.Format("PREMON = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**PREMON").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**PREMON").ToString("yyyyMMdd HH:mm:ss")));
			Console.WriteLine("***Stop KEYWORD tests...");
			Console.WriteLine("");
		}

	}
}
