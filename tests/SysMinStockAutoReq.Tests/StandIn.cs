using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The SQL Server stand-in (stubs/SqlServer) on a free port, with its own data folder and src/Database loaded.</summary>
public class StandIn : IDisposable
{
	readonly Process process;
	public readonly int Port;
	public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

	public StandIn()
	{
		string bin = Path.GetDirectoryName(new Uri(typeof(StandIn).Assembly.CodeBase).LocalPath);
		string root = bin;
		while (!File.Exists(Path.Combine(root, "SysMinStockAutoReq.slnx"))) root = Path.GetDirectoryName(root);
		string config = Path.GetFileName(Path.GetDirectoryName(bin));
		Directory.CreateDirectory(Folder);
		process = Process.Start(new ProcessStartInfo("dotnet",
			$"\"{root}/stubs/SqlServer/bin/{config}/net10.0/SqlServer.dll\" --port 0 --data \"{Folder}\" --script \"{root}/src/Database/Schema.sql\" --database ERP")
			{ UseShellExecute = false, RedirectStandardOutput = true });
		string line = process.StandardOutput.ReadLine();
		Port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
	}

	/// <summary>A GlbLibSrv connected to the stand-in, logging into the stand-in's folder.</summary>
	public GlbLibSrv Connect()
	{
		var lib = new GlbLibSrv { ServerName = "127.0.0.1," + Port, DatabaseName = "ERP", Sqluser = "sa", Sqlpass = "sa", Companyid = 1, ProgramPath = Folder + "/" };
		Assert.True(lib.Connectdb(), lib.ConHata);
		return lib;
	}

	/// <summary>Parameters from name, value pairs, as GlbLibSrv's callers build them.</summary>
	public static ArrayList Params(GlbLibSrv lib, params object[] nameValues)
	{
		var list = new ArrayList();
		for (int i = 0; i < nameValues.Length; i += 2) lib.AddParams(list, (string)nameValues[i], nameValues[i + 1]);
		return list;
	}

	public string Log => File.Exists(Folder + "/BellavexEntegrasyon.log") ? File.ReadAllText(Folder + "/BellavexEntegrasyon.log") : "";

	public void Dispose()
	{
		process.Kill();
	}
}
