/*
 * Console check that runs both machine-list implementations through the shared interface,
 * refreshing each with the default domain and printing every name found.
 */
using System;

namespace BRABEVIO.Common.MachineList
{
	/// <summary>
	/// Summary description for UnitTest.
	/// </summary>
	public class UnitTest
	{
		//---------------------------------------------------------------------
		// UnitTest MAIN 
		public static void Main() 
		{
 			TestMachineList();
		}

		private static void TestMachineList() 
		{
			Console.WriteLine("***Start MACHINE LIST testing...");
			IDomainMachineNameList machineList = null;
			for (int i=0; i<2; i++) 
			{
				if (i==0) 
				{
					Console.WriteLine("\tMachine List - Win32API");
					machineList = new DomainMachineNameListWin32();
				}
				else if (i==1) 
				{
					Console.WriteLine("\tMachine List - ADSI");
					machineList = new DomainMachineNameListADSI();
				}
				Console.Write("\t\tRefreshing list...");
				// The Win32 version swallows its own errors and may report zero machines, while an
				// ADSI failure rethrows and ends the test here.
				machineList.RefreshList();
				Console.WriteLine("done.");
				Console.WriteLine("\t\tFound {0} machines:", machineList.Count);
				for (int j=0; j<machineList.Count; j++) 
				{
					Console.WriteLine("\t\t\tMachine #{0} - '{1}'", j, machineList.Item(j));
				}
				Console.WriteLine();
			}
			Console.WriteLine("***Stop MACHINE LIST testing...");
			Console.WriteLine("");
		}
	}
}
