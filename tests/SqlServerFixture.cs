using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in with the site's database script on the port of the tests'
	/// App.config, as the README starts it, and stops it after the tests.
	/// </summary>
	public sealed class SqlServerFixture : IDisposable
	{
		public const int Port = 14331;
		private readonly Process _server;

		public SqlServerFixture()
		{
			string root = ProgramRun.RepoRoot;
			ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(root, "stubs", "sqlserver", "start"),
				"\"" + Path.Combine(root, "001_briberix", "db", "BRABEVIO.sql") + "\" " + Port);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			_server = Process.Start(psi);
			string line = _server.StandardOutput.ReadLine();
			if (line == null || !line.StartsWith("listening"))
				throw new InvalidOperationException("The SQL Server stand-in did not start: " + line);
		}

		public void Dispose()
		{
			if (!_server.HasExited)
				_server.Kill();
			_server.Dispose();
		}
	}

	[CollectionDefinition("sqlserver")]
	public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
	{
	}
}
