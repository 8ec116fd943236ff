using System;
using System.IO;
using BRABEVIO.Common.MachineList;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>
	/// The Win32 machine list over the stand-in network (WINAPI_NETWORK); the test run
	/// itself goes through stubs/winapi/run, as the README's test command does.
	/// </summary>
	public class MachineListTests
	{
		[Fact]
		public void Win32ListHasTheMachinesOfTheDomain()
		{
			string file = Path.Combine(ProgramRun.NewFolder("net"), "network.txt");
			File.WriteAllText(file, "CIMSLAB\\HOST1\nCIMSLAB\\HOST2\nOTHER\\HOST3\n");
			Environment.SetEnvironmentVariable("WINAPI_NETWORK", file);
			DomainMachineNameListWin32 list = new DomainMachineNameListWin32();
			list.RefreshList();
			Assert.Equal(new object[] { @"\\HOST1", @"\\HOST2" }, new System.Collections.ArrayList(list).ToArray());
			list.RefreshList("other");
			Assert.Equal(new object[] { @"\\HOST3" }, new System.Collections.ArrayList(list).ToArray());

			// The ADSI list asks Mono's System.DirectoryServices for WinNT://, which it lacks.
			Assert.ThrowsAny<Exception>(() => new DomainMachineNameListADSI().RefreshList("CIMSLAB"));
		}
	}
}
