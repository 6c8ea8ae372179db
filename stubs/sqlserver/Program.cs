// Stands in for Microsoft SQL Server: listens on 127.0.0.1:<port>, speaks TDS 7.4 to SqlClient
// and runs the statements on the SQLite file named on the command line.
// Usage: dotnet SqlServerStandIn.dll <port> <sqlite-file>   (its log goes to <sqlite-file>.log)
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2 || !int.TryParse(args[0], out int port))
			{
				Console.Error.WriteLine("usage: SqlServerStandIn <port> <sqlite-file>");
				return 2;
			}
			string file = Path.GetFullPath(args[1]);
			string dir = Path.GetDirectoryName(file);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			logFile = file + ".log";
			Engine.ConnectionString = new SqliteConnectionStringBuilder { DataSource = file, DefaultTimeout = 30, Pooling = false }.ToString();
			Engine.Init();
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Log("listening on 127.0.0.1:" + port + ", data in " + file);
			Console.WriteLine("SqlServerStandIn listening on 127.0.0.1:" + port);
			int spid = 50;
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				int id = Interlocked.Increment(ref spid);
				var thread = new Thread(() => new TdsSession(client, id).Run()) { IsBackground = true };
				thread.Start();
			}
		}

		static readonly object logLock = new object();
		static string logFile;

		public static void Log(string msg)
		{
			lock (logLock)
				File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
		}
	}
}
