// Stand-in for SQL Server, for running and testing this project where SQL Server can't be had.
// It listens on 127.0.0.1, speaks as much TDS 7.4 as System.Data.SqlClient uses, and hands each
// statement, translated from the T-SQL forms that the project uses, to SQLite (Microsoft.Data.Sqlite).
// Each database is a SQLite file NAME.db in the --data folder.
//
//   dotnet SqlServer.dll [--port 1433] [--data DIR] [--script FILE --database NAME]
//
// --script runs a T-SQL script (batches split on lines that hold only GO) into that database before
// it listens. --port 0 takes a free port; the port is printed in the "listening" line.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

static class Program
{
	static int Main(string[] args)
	{
		int port = 1433;
		string data = ".", script = null, database = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--port": port = int.Parse(args[i + 1]); break;
				case "--data": data = args[i + 1]; break;
				case "--script": script = args[i + 1]; break;
				case "--database": database = args[i + 1]; break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		Directory.CreateDirectory(data);
		Engine.DataFolder = Path.GetFullPath(data);
		if (script != null)
		{
			using var session = new Session(database ?? "master");
			foreach (var batch in Engine.SplitGo(File.ReadAllText(script)))
			{
				var output = new ResultSink();
				session.RunBatch(batch, new Dictionary<string, object>(), output);
				if (output.Error != null)
				{
					Console.Error.WriteLine("script error: " + output.Error + "\n" + batch);
					return 1;
				}
			}
		}
		var listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
		Console.Out.Flush();
		while (true)
		{
			var client = listener.AcceptTcpClient();
			new Thread(() => new TdsConnection(client).Run()) { IsBackground = true }.Start();
		}
	}
}
