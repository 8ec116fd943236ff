/*
 * Starts the web site once for every test in the "site" collection and gives those tests a small
 * HTTP client. SiteFixture runs the repository's start script on fixed ports. It reads the
 * script's first output line to learn the base URL, and on disposal it sends TERM and waits.
 * Browser keeps its cookies across requests, so the session set by one Get carries to the next. It
 * also holds the status, content type, Location header and final URL of the last response only.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace BRABEVIO.Tests
{
	/// <summary>
	/// Starts the web site with its start script (SQL Server stand-in, FastCGI server, nginx) on
	/// test ports, and stops it with TERM, as a user stops it.
	/// </summary>
	public sealed class SiteFixture : IDisposable
	{
		/// <summary>
		/// Base address ending in "/", taken from the script's "Site: " line.
		/// </summary>
		public readonly string Url;
		private readonly Process _site;

		public SiteFixture()
		{
			ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(ProgramRun.RepoRoot, "001_briberix", "start"));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.EnvironmentVariables["SITE_PORT"] = "18080";
			psi.EnvironmentVariables["SITE_FASTCGI_PORT"] = "19011";
			_site = Process.Start(psi);
			// Blocks until the script prints its first line. A script that exits silently gives
			// null and the constructor throws.
			string line = _site.StandardOutput.ReadLine();
			if (line == null || !line.StartsWith("Site: "))
				throw new InvalidOperationException("The site did not start: " + line);
			Url = line.Substring(6, line.IndexOf("/Default.aspx") - 6) + "/";
		}

		public void Dispose()
		{
			// TERM is sent through the kill command, then the script is given up to 20 seconds to
			// exit.
			Process.Start("kill", "-TERM " + _site.Id).WaitForExit();
			_site.WaitForExit(20000);
			_site.Dispose();
		}
	}

	/// <summary>
	/// Tests marked [Collection("site")] share one SiteFixture, so the site starts once for all of
	/// them.
	/// </summary>
	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<SiteFixture>
	{
	}

	/// <summary>A browser's part: cookies, redirects, form posts with the page's hidden fields.</summary>
	internal class Browser
	{
		public readonly CookieContainer Cookies = new CookieContainer();
		public string ContentType;
		public string Location;
		public Uri FinalUrl;

		public string Get(string url, bool follow = true)
		{
			return Send(url, null, follow);
		}

		/// <summary>Posts the fields with the hidden inputs of the form page to the form's URL.</summary>
		public string Submit(string formUrl, string formPage, IDictionary<string, string> fields)
		{
			StringBuilder body = new StringBuilder();
			// Takes the ASP.NET hidden inputs, whose names start with "__", from the page. Each
			// value is HTML-decoded and then URL-escaped. A hidden field the caller also supplies
			// is left out, so the caller's value wins.
			foreach (Match m in Regex.Matches(formPage, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
				if (!fields.ContainsKey(m.Groups[1].Value))
					body.Append(m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)) + "&");
			foreach (KeyValuePair<string, string> f in fields)
				body.Append(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value) + "&");
			return Send(formUrl, body.ToString(), true);
		}

		private string Send(string url, string form, bool follow)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.CookieContainer = Cookies;
			request.Accept = "text/html";
			// Turning following off lets a test read a redirect's Location header instead of the
			// target page.
			request.AllowAutoRedirect = follow;
			request.Timeout = 120000;
			if (form != null)
			{
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				byte[] data = Encoding.UTF8.GetBytes(form);
				using (Stream s = request.GetRequestStream())
					s.Write(data, 0, data.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				response = (HttpWebResponse)ex.Response;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				ContentType = response.ContentType;
				Location = response.Headers["Location"];
				FinalUrl = response.ResponseUri;
				StatusCode = (int)response.StatusCode;
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Status code of the last response.
		/// </summary>
		public int StatusCode;
	}
}
