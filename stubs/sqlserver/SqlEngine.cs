// Stand-in for SQL Server (not SQL Server): runs the T-SQL that the project sends on an in-memory
// SQLite database loaded from a GO-separated T-SQL script. CREATE PROCEDURE blocks of the script
// are kept and run on an RPC call with the parameters sent, converted to their declared types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	internal sealed class ResultSet
	{
		public List<string> Names = new List<string>();
		public List<object[]> Rows = new List<object[]>();
	}

	internal sealed class SqlEngine
	{
		private sealed class Procedure
		{
			public List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
			public string Body;
		}

		private static readonly Regex ProcedurePattern = new Regex(
			@"^(?:\s*--[^\n]*\n)*\s*CREATE\s+PROCEDURE\s+(\w+)(.*?)\bAS\b(.*)$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex ParameterPattern = new Regex(@"@(\w+)\s+(\w+)", RegexOptions.IgnoreCase);

		private readonly SqliteConnection _db = new SqliteConnection("Data Source=:memory:");
		private readonly Dictionary<string, Procedure> _procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
		private readonly object _lock = new object();

		public SqlEngine(string scriptPath)
		{
			_db.Open();
			// T-SQL functions the project's SQL uses that SQLite lacks or names differently.
			_db.CreateFunction("len", (object s) => s == null || s is DBNull ? (object)DBNull.Value : (long)s.ToString().TrimEnd(' ').Length);
			_db.CreateFunction("substring", (object s, object start, object length) => Substring(s, start, length));
			foreach (string batch in Regex.Split(File.ReadAllText(scriptPath), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				if (batch.Trim().Length == 0)
					continue;
				Match m = ProcedurePattern.Match(batch);
				if (m.Success)
				{
					Procedure p = new Procedure();
					foreach (Match pm in ParameterPattern.Matches(m.Groups[2].Value))
						p.Parameters.Add(new KeyValuePair<string, string>(pm.Groups[1].Value, pm.Groups[2].Value.ToLowerInvariant()));
					p.Body = m.Groups[3].Value;
					_procedures[m.Groups[1].Value] = p;
				}
				else
				{
					int affected;
					Execute(batch, new Dictionary<string, object>(), out affected);
				}
			}
		}

		private static object Substring(object s, object start, object length)
		{
			if (s == null || s is DBNull || start is DBNull || length is DBNull)
				return DBNull.Value;
			string text = s.ToString();
			long from = Convert.ToInt64(start, CultureInfo.InvariantCulture) - 1;
			long count = Convert.ToInt64(length, CultureInfo.InvariantCulture);
			if (count <= 0 || from >= text.Length)
				return "";
			return text.Substring((int)from, (int)Math.Min(count, text.Length - from));
		}

		/// <summary>Runs a batch; named parameters bind by name (with or without the @).</summary>
		public List<ResultSet> Execute(string sql, IDictionary<string, object> parameters, out int affected)
		{
			List<ResultSet> results = new List<ResultSet>();
			lock (_lock)
			{
				using (SqliteCommand cmd = _db.CreateCommand())
				{
					cmd.CommandText = sql;
					foreach (KeyValuePair<string, object> p in parameters)
						cmd.Parameters.AddWithValue("@" + p.Key.TrimStart('@'), p.Value ?? DBNull.Value);
					using (SqliteDataReader reader = cmd.ExecuteReader())
					{
						do
						{
							if (reader.FieldCount == 0)
								continue;
							ResultSet rs = new ResultSet();
							for (int i = 0; i < reader.FieldCount; i++)
								rs.Names.Add(reader.GetName(i));
							while (reader.Read())
							{
								object[] row = new object[reader.FieldCount];
								reader.GetValues(row);
								rs.Rows.Add(row);
							}
							results.Add(rs);
						} while (reader.NextResult());
						affected = reader.RecordsAffected;
					}
				}
			}
			return results;
		}

		/// <summary>Runs a procedure of the script; a parameter not sent (or sent as default) is NULL.</summary>
		public List<ResultSet> ExecuteProcedure(string name, IDictionary<string, object> sent, out int affected)
		{
			Procedure p;
			if (!_procedures.TryGetValue(name, out p))
				throw new SqlServerError(2812, "Could not find stored procedure '" + name + "'.");
			Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, object> s in sent)
				values[s.Key.TrimStart('@')] = s.Value;
			Dictionary<string, object> bound = new Dictionary<string, object>();
			foreach (KeyValuePair<string, string> declared in p.Parameters)
			{
				object value;
				values.TryGetValue(declared.Key, out value);
				bound[declared.Key] = ToDeclaredType(value, declared.Value);
			}
			return Execute(p.Body, bound, out affected);
		}

		/// <summary>As SQL Server converts a sent string to the declared parameter type (int, datetime; others stay text).</summary>
		private static object ToDeclaredType(object value, string type)
		{
			if (value == null || value is DBNull)
				return DBNull.Value;
			string text = (string)value;
			long l;
			DateTime dt;
			switch (type)
			{
				case "int":
					if (long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
						return l;
					throw new SqlServerError(245, "Conversion failed when converting the value '" + text + "' to data type " + type + ".");
				case "datetime":
					if (DateTime.TryParse(text, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out dt))
						return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					throw new SqlServerError(241, "Conversion failed when converting date and/or time from character string.");
				default:
					return text;
			}
		}
	}

	/// <summary>An error the client gets as an ERROR token.</summary>
	internal sealed class SqlServerError : Exception
	{
		public readonly int Number;

		public SqlServerError(int number, string message) : base(message)
		{
			Number = number;
		}
	}
}
