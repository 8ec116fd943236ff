using System;
using System.Diagnostics;
using System.IO;

namespace BRABEVIO.Tests
{
	/// <summary>
	/// Runs one of the built programs the way its user does: mono with MONO_IOMAP=all, optionally
	/// through the Windows API stand-in's wrapper (stubs/winapi/run).
	/// </summary>
	internal static class ProgramRun
	{
		public static string RepoRoot
		{
			get
			{
				string dir = AppContext.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "BRABEVIO.sln")))
					dir = Path.GetDirectoryName(dir.TrimEnd('/'));
				return dir;
			}
		}

		public static string Run(string exeName, bool withWinApi, params string[] args)
		{
			return RunIn(null, exeName, withWinApi, args);
		}

		/// <summary>Runs the program in the time zone TZ names (null: this machine's).</summary>
		public static string RunIn(string timeZone, string exeName, bool withWinApi, params string[] args)
		{
			string exe = Path.Combine(AppContext.BaseDirectory, exeName);
			string command = "mono";
			string arguments = Quote(exe);
			if (withWinApi)
			{
				command = Path.Combine(RepoRoot, "stubs", "winapi", "run");
				arguments = "mono " + arguments;
			}
			foreach (string a in args)
				arguments += " " + Quote(a);
			ProcessStartInfo psi = new ProcessStartInfo(command, arguments);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			if (timeZone != null)
				psi.EnvironmentVariables["TZ"] = timeZone;
			using (Process p = Process.Start(psi))
			{
				System.Threading.Tasks.Task<string> err = p.StandardError.ReadToEndAsync();
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output + err.Result;
			}
		}

		private static string Quote(string s)
		{
			return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		/// <summary>A fresh folder for one test.</summary>
		public static string NewFolder(string name)
		{
			string dir = Path.Combine(Path.GetTempPath(), "brabevio-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>A collectors file with one collector whose parameters are name=value pairs.</summary>
		public static string CollectorsFile(string folder, string collector, params string[] parameters)
		{
			string xml = "<BRABEVIOCollectors><Collectors><Collector name=\"" + collector + "\" instanceName=\"I1\"><Parameters>";
			foreach (string p in parameters)
			{
				int eq = p.IndexOf('=');
				xml += "<Parameter name=\"" + p.Substring(0, eq) + "\" value=\"" + System.Security.SecurityElement.Escape(p.Substring(eq + 1)) + "\"/>";
			}
			xml += "</Parameters></Collector></Collectors></BRABEVIOCollectors>";
			string file = Path.Combine(folder, "collectors.xml");
			File.WriteAllText(file, xml);
			return file;
		}
	}
}
