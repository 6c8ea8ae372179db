/*
 * Brings up a database server process and an xsp4 web server for the site tests, shares them with
 * every test class in the "Site" collection, and ends them afterwards. The constructor picks two
 * free loopback ports and starts the database process on a new file in a temporary work directory.
 * It then copies web/ into that directory with its connection string pointed at the database port,
 * starts xsp4 and waits until it answers a GET. Both processes' output lines go into one buffer
 * for timeout messages. SiteClient keeps cookies across requests, so tests can log in, post
 * ASP.NET forms back with their hidden fields, and call SOAP and AjaxPro endpoints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace LPWAS.Tests
{
	/// <summary>
	/// xUnit creates one SiteFixture for all classes marked [Collection("Site")] and disposes it
	/// after the last of them. Tests in the collection therefore share the processes and the
	/// database, and they do not run in parallel with each other.
	/// </summary>
	[CollectionDefinition("Site")]
	public class SiteCollection : ICollectionFixture<SiteFixture> { }

	/// <summary>
	/// Starts the SQL Server stand-in with a new database file and the patched xsp4 serving a copy of web/
	/// whose AS3 points at it, both on free loopback ports; stops both by process id at the end.
	/// xsp4 is started again when it exits (an application restart ends it), as start.sh does.
	/// </summary>
	public class SiteFixture : IDisposable
	{
		public string RepoRoot { get; private set; }
		public string WorkDir { get; private set; }
		public string SiteDir { get; private set; }
		public string DatabaseFile { get; private set; }
		/// <summary>
		/// Both ports come from FreePort before any process starts. DbPort goes into web.config and
		/// ConnectionString, and WebPort into BaseUrl and xsp4's arguments.
		/// </summary>
		public int DbPort { get; private set; }
		public int WebPort { get; private set; }
		public string BaseUrl { get; private set; }
		public string ConnectionString { get; private set; }

		private Process db;
		private Process xsp;
		/// <summary>
		/// Dispose sets this before killing xsp4, so the Exited handler does not start it again. It
		/// is volatile because Exited is raised on another thread.
		/// </summary>
		private volatile bool stopping;
		/// <summary>
		/// The output and error handlers of both processes append to this from other threads, so
		/// every access locks on it.
		/// </summary>
		private readonly StringBuilder output = new StringBuilder();

		public SiteFixture()
		{
			RepoRoot = FindRepoRoot();
			// A random eight-hex-digit suffix gives each run its own directory, e.g.
			// lpwas-tests-3f9a0c1b under the temp path.
			WorkDir = Path.Combine(Path.GetTempPath(), "lpwas-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(WorkDir);
			DatabaseFile = Path.Combine(WorkDir, "lpwas.db");
			DbPort = FreePort();
			WebPort = FreePort();
			BaseUrl = "http://127.0.0.1:" + WebPort + "/";
			// Tests use this to query the database process directly; the site reads its own
			// rewritten web.config.
			ConnectionString = "Data Source=127.0.0.1," + DbPort + ";Initial Catalog=LPWAS;User ID=lpwas;Password=lpwas";

			string standIn = Path.Combine(RepoRoot, "stubs", "sqlserver", "bin", "SqlServerStandIn.dll");
			if (!File.Exists(standIn))
				throw new InvalidOperationException("SQL Server stand-in not built: " + standIn);
			// The arguments are the port and the database file, each path quoted so that spaces
			// survive. The working directory is WorkDir, so Dispose removes whatever the process
			// writes there.
			db = Start("dotnet", "\"" + standIn + "\" " + DbPort + " \"" + DatabaseFile + "\"", WorkDir, null);
			// The database is ready once a TCP connect to its port succeeds; this is polled every
			// 300 ms for up to 30 s.
			WaitFor(() => CanConnect(DbPort), 30, "SQL Server stand-in on port " + DbPort);

			SiteDir = Path.Combine(WorkDir, "web");
			// The copy takes the config edit below and any files the site writes, so the
			// repository's web/ stays untouched.
			CopySite(Path.Combine(RepoRoot, "web"), SiteDir);
			string config = Path.Combine(SiteDir, "web.config");
			string text = File.ReadAllText(config);
			// Replace would silently do nothing if this text were absent, so its absence stops the
			// fixture here.
			if (!text.Contains("Data Source=127.0.0.1,14330"))
				throw new InvalidOperationException("AS3 in web/web.config does not name 127.0.0.1,14330");
			File.WriteAllText(config, text.Replace("Data Source=127.0.0.1,14330", "Data Source=127.0.0.1," + DbPort));
			Directory.CreateDirectory(Path.Combine(WorkDir, "tmp"));
			StartXsp();
			WaitFor(Answers, 120, "xsp4 on " + BaseUrl);
		}

		/// <summary>what the stand-in and xsp4 printed so far (for failure messages)</summary>
		public string Output { get { lock (output) return output.ToString(); } }

		/// <summary>
		/// Each call returns a client with its own empty cookie container, so it has no session
		/// until it logs in.
		/// </summary>
		public SiteClient NewClient()
		{
			return new SiteClient(BaseUrl);
		}

		private void StartXsp()
		{
			// MONO_PATH lets mono resolve assemblies beside xsp4.exe, MONO_IOMAP makes Mono map
			// file names case-insensitively, and TMPDIR keeps temporary files inside WorkDir.
			var env = new Dictionary<string, string> {
				{ "TMPDIR", Path.Combine(WorkDir, "tmp") },
				{ "MONO_IOMAP", "all" },
				{ "MONO_PATH", Path.Combine(RepoRoot, "stubs", "xsp", "out") },
			};
			// xsp4 serves the copy in SiteDir on the loopback address only. --nonstop keeps it
			// running without waiting for a key press on stdin.
			xsp = Start("mono", "\"" + Path.Combine(RepoRoot, "stubs", "xsp", "out", "xsp4.exe") + "\" --address 127.0.0.1 --port " + WebPort + " --nonstop", SiteDir, env);
			xsp.EnableRaisingEvents = true;
			// Unless the fixture is stopping, an exit starts a new xsp4 on the same port and
			// replaces the xsp field, so Dispose kills the current process.
			xsp.Exited += (s, e) => { if (!stopping) StartXsp(); };
		}

		/// <summary>
		/// Output and error are read asynchronously, line by line, into the shared buffer, which
		/// also keeps a child from blocking on a full pipe.
		/// </summary>
		private Process Start(string file, string args, string dir, Dictionary<string, string> env)
		{
			var psi = new ProcessStartInfo(file, args) {
				WorkingDirectory = dir, UseShellExecute = false,
				RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true
			};
			if (env != null)
				foreach (var kv in env)
					psi.EnvironmentVariables[kv.Key] = kv.Value;
			var p = Process.Start(psi);
			// A null Data marks the end of the stream, so it is skipped.
			DataReceivedEventHandler log = (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
			p.OutputDataReceived += log;
			p.ErrorDataReceived += log;
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		/// <summary>
		/// Send returns the body even for error statuses. Only a failure with no HTTP response,
		/// such as a refused connection, counts as not ready.
		/// </summary>
		private bool Answers()
		{
			try
			{
				NewClient().Get("");
				return true;
			}
			catch (WebException)
			{
				return false;
			}
		}

		/// <summary>
		/// Polls every 300 ms until ready returns true. On timeout it disposes first, because a
		/// throwing constructor leaves no instance for xUnit to dispose, and then throws with all
		/// output collected so far.
		/// </summary>
		private void WaitFor(Func<bool> ready, int seconds, string what)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!ready())
			{
				if (DateTime.Now > end)
				{
					Dispose();
					throw new TimeoutException(what + " did not answer in " + seconds + "s. Output:\n" + Output);
				}
				Thread.Sleep(300);
			}
		}

		private static bool CanConnect(int port)
		{
			try
			{
				using (var c = new TcpClient())
				{
					c.Connect(IPAddress.Loopback, port);
					return true;
				}
			}
			catch (SocketException)
			{
				return false;
			}
		}

		/// <summary>
		/// Binding to port 0 lets the OS choose an unused port. The listener is stopped at once so
		/// that a child process can bind that port.
		/// </summary>
		private static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// Walks up from the test binary's directory to the first directory that holds
		/// LPWAS.csproj. TrimEnd removes a trailing separator so that GetDirectoryName goes up one
		/// level, and null at the filesystem root ends the loop.
		/// </summary>
		private static string FindRepoRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "LPWAS.csproj")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			if (dir == null)
				throw new InvalidOperationException("LPWAS.csproj not found above " + AppDomain.CurrentDomain.BaseDirectory);
			return dir;
		}

		/// <summary>
		/// Copies recursively, leaving out logs, export and UserDirectories at every depth.
		/// File.Copy does not overwrite, so the target must be new, which the fresh WorkDir
		/// ensures.
		/// </summary>
		private static void CopySite(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			foreach (string d in Directory.GetDirectories(from))
			{
				string name = Path.GetFileName(d);
				if (name != "logs" && name != "export" && name != "UserDirectories")
					CopySite(d, Path.Combine(to, name));
			}
		}

		/// <summary>
		/// Kills a process that is still running and waits up to 5 s for it.
		/// InvalidOperationException is ignored so that Dispose goes on to its next step.
		/// </summary>
		private static void Stop(Process p)
		{
			try
			{
				if (p != null && !p.HasExited)
				{
					p.Kill();
					p.WaitForExit(5000);
				}
			}
			catch (InvalidOperationException) { }
		}

		/// <summary>
		/// stopping is set first so that killing xsp4 does not start a new one. xsp4 is stopped
		/// before the database, and a failed delete of WorkDir is ignored. WaitFor also calls this
		/// method.
		/// </summary>
		public void Dispose()
		{
			stopping = true;
			Stop(xsp);
			Stop(db);
			try { Directory.Delete(WorkDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
		}
	}

	/// <summary>
	/// A browser-like client: keeps cookies (the session), GETs pages and POSTs forms back.
	/// </summary>
	public class SiteClient
	{
		public string BaseUrl { get; private set; }
		public CookieContainer Cookies { get; private set; }
		/// <summary>
		/// Each Send sets these from the final response after any redirects.
		/// </summary>
		public HttpStatusCode LastStatus { get; private set; }
		public Uri LastUrl { get; private set; }
		public WebHeaderCollection LastHeaders { get; private set; }

		public SiteClient(string baseUrl)
		{
			BaseUrl = baseUrl;
			// One container shared by all requests keeps the ASP.NET session cookie across calls.
			Cookies = new CookieContainer();
		}

		/// <summary>GET a page (path relative to the site root); the body also for error statuses</summary>
		public string Get(string path)
		{
			return Send("GET", path, null, null, null);
		}

		/// <summary>POST form fields (application/x-www-form-urlencoded)</summary>
		public string PostForm(string path, IDictionary<string, string> fields)
		{
			// Joins key=value pairs with &, percent-encoding each part and sending a null value as
			// empty. For example, a="x y" and b=null give a=x%20y&b=.
			var sb = new StringBuilder();
			foreach (var kv in fields)
			{
				if (sb.Length > 0)
					sb.Append('&');
				sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value ?? ""));
			}
			return Send("POST", path, "application/x-www-form-urlencoded", sb.ToString(), null);
		}

		/// <summary>POST a page's form back like a browser: its hidden fields, then the given fields,
		/// with __EVENTTARGET/__EVENTARGUMENT when an event target is named</summary>
		public string PostBack(string path, string html, IDictionary<string, string> fields, string eventTarget = null)
		{
			// Later assignments win. The event target is set before the caller's fields, and those
			// fields override hidden fields of the same name and can still override the target.
			var all = HiddenFields(html);
			if (eventTarget != null)
			{
				all["__EVENTTARGET"] = eventTarget;
				all["__EVENTARGUMENT"] = "";
			}
			if (fields != null)
				foreach (var kv in fields)
					all[kv.Key] = kv.Value;
			return PostForm(path, all);
		}

		/// <summary>POST a SOAP 1.1 envelope with its SOAPAction header</summary>
		public string PostSoap(string path, string soapAction, string envelope)
		{
			// The SOAPAction value is sent in double quotes, as SOAP 1.1 expects.
			return Send("POST", path, "text/xml; charset=utf-8", envelope, new Dictionary<string, string> { { "SOAPAction", "\"" + soapAction + "\"" } });
		}

		/// <summary>POST any body with the given content type and headers</summary>
		public string Send(string method, string path, string contentType, string body, IDictionary<string, string> headers)
		{
			// path is resolved against BaseUrl, so "Login.aspx" becomes BaseUrl + "Login.aspx" and
			// "" is the site root.
			var req = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(BaseUrl), path));
			req.Method = method;
			req.CookieContainer = Cookies;
			// Redirects are followed, so LastUrl shows where a post ended up, such as a generated
			// report file.
			req.AllowAutoRedirect = true;
			req.Timeout = 120000;
			if (headers != null)
				foreach (var kv in headers)
					req.Headers[kv.Key] = kv.Value;
			// Only a non-null body is written. GET passes null and sends neither a content type
			// nor a length.
			if (body != null)
			{
				byte[] data = Encoding.UTF8.GetBytes(body);
				req.ContentType = contentType;
				req.ContentLength = data.Length;
				using (var s = req.GetRequestStream())
					s.Write(data, 0, data.Length);
			}
			HttpWebResponse resp;
			try
			{
				resp = (HttpWebResponse)req.GetResponse();
			}
			catch (WebException e)
			{
				// An HTTP error status arrives as a WebException that carries a response. That
				// response is read like a success so tests can inspect the error page, and
				// failures with no response are rethrown.
				resp = e.Response as HttpWebResponse;
				if (resp == null)
					throw;
			}
			using (resp)
			using (var r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
			{
				LastStatus = resp.StatusCode;
				LastUrl = resp.ResponseUri;
				LastHeaders = resp.Headers;
				return r.ReadToEnd();
			}
		}

		/// <summary>the hidden input fields of a page (__VIEWSTATE, __EVENTVALIDATION, __VIEWSTATEGENERATOR, ...)</summary>
		public static Dictionary<string, string> HiddenFields(string html)
		{
			var fields = new Dictionary<string, string>();
			// Matches only hidden inputs whose attributes are in double quotes and skips inputs
			// without a name. A later input with the same name replaces an earlier one, and values
			// are HTML-decoded, so &amp; comes back as &.
			foreach (Match m in Regex.Matches(html, "<input[^>]*type=\"hidden\"[^>]*>", RegexOptions.IgnoreCase))
			{
				string name = Attribute(m.Value, "name");
				if (name != null)
					fields[name] = WebUtility.HtmlDecode(Attribute(m.Value, "value") ?? "");
			}
			return fields;
		}

		private static string Attribute(string tag, string name)
		{
			// The leading \s stops "name" from matching inside, say, "data-name". The name is
			// inserted unescaped, so it must be a plain attribute name.
			Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
			return m.Success ? m.Groups[1].Value : null;
		}
	}
}
