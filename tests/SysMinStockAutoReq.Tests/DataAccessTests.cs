/*
 * Runs GlbLibSrv's data access against one StandIn SQL server shared by the class fixture, so rows
 * written by one test stay visible to the others. Covers parameter lists from StandIn.Params,
 * plain and parameterised reads, transactions, a data adapter saving a DataTable, and the fallback
 * to a mirror server.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class DataAccessTests : IClassFixture<StandIn>
{
	readonly StandIn server;
	public DataAccessTests(StandIn server) { this.server = server; }

	[Fact]
	public void InsertUpdateReadAndTransactionsThroughGlbLibSrv()
	{
		var lib = server.Connect();
		// Only some STOCK columns are given here; the update then sets two more, and the read
		// below sees the inserted and the updated values together.
		lib.InsertTable("STOCK", StandIn.Params(lib, "COMPANYID", 1, "STOCKID", 501, "STOCKNO", "V-501", "QUANTITYMIN", 2.5, "STATUS", 2));
		lib.UpdateTable("STOCK", StandIn.Params(lib, "STOCKNAME", "Vida", "MINORDERQUANTITY", 4), "STOCKID = 501");
		lib.InsertTable("REQUEST", StandIn.Params(lib, "COMPANYID", 1, "CPERIODID", 0, "RECEIPTID", 501, "TRANSTYPE", 322, "TRANSDATE", new DateTime(2026, 5, 4)));

		var stock = lib.GetDataTableParam("SELECT * FROM STOCK WHERE STOCKID = @STOCKID", StandIn.Params(lib, "STOCKID", 501));
		Assert.Equal(typeof(int), stock.Columns["STOCKID"].DataType);
		Assert.Equal(typeof(string), stock.Columns["STOCKNAME"].DataType);
		Assert.Equal(typeof(double), stock.Columns["QUANTITYMIN"].DataType);
		Assert.Equal("Vida", stock.Rows[0]["STOCKNAME"]);
		Assert.Equal(4.0, stock.Rows[0]["MINORDERQUANTITY"]);
		var request = lib.GetDataTableParam("SELECT TRANSDATE FROM REQUEST WHERE TRANSDATE = @TRANSDATE", StandIn.Params(lib, "TRANSDATE", new DateTime(2026, 5, 4)));
		Assert.Equal(new DateTime(2026, 5, 4), request.Rows[0]["TRANSDATE"]);

		lib.BeginTransaction();
		lib.InsertTable("STOCK", StandIn.Params(lib, "COMPANYID", 1, "STOCKID", 502));
		lib.RollBackTransaction();
		// After RollBackTransaction the insert of 502 is gone, while the commit below keeps 503.
		Assert.Equal(0, lib.GetDataTable("SELECT * FROM STOCK WHERE STOCKID = 502").Rows.Count);
		lib.BeginTransaction();
		lib.InsertTable("STOCK", StandIn.Params(lib, "COMPANYID", 1, "STOCKID", 503));
		lib.CommitTransaction();
		Assert.Equal(1, lib.GetDataTable("SELECT * FROM STOCK WHERE STOCKID = 503").Rows.Count);

		// A failing query returns null rather than throwing, and the server's error text lands in
		// the log under server.Folder.
		Assert.Null(lib.GetDataTable("SELECT * FROM NOSUCHTABLE"));
		Assert.Contains("no such table: NOSUCHTABLE", server.Log);
	}

	[Fact]
	public void CreateDataAdaptorSavesAddedChangedAndDeletedRows()
	{
		var lib = server.Connect();
		foreach (int id in new[] { 1, 2, 3 })
			lib.InsertTable("BANK", StandIn.Params(lib, "COMPANYID", 1, "BANKID", id, "BANKNAME", "Banka " + id));
		var da = lib.CreateDataAdaptor(new SqlDataAdapter(), "SELECT * FROM BANK");
		var table = new DataTable();
		da.Fill(table);
		table.Rows.Add(1, 4, "Banka 4");
		table.Select("BANKID = 2")[0]["BANKNAME"] = "Yeni";
		table.Select("BANKID = 3")[0].Delete();
		// One insert, one update and one delete count as three affected rows.
		Assert.Equal(3, da.Update(table));
		var saved = lib.GetDataTable("SELECT BANKID, BANKNAME FROM BANK ORDER BY BANKID");
		Assert.Equal(new[] { "1 Banka 1", "2 Yeni", "4 Banka 4" }, saved.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
	}

	[Fact]
	public void AnUnreachableServerFallsBackToTheMirror()
	{
		// Binding to port 0 picks a free port; stopping the listener leaves nothing listening
		// there, so the first server refuses connections.
		var closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		int port = ((IPEndPoint)closed.LocalEndpoint).Port;
		closed.Stop();
		// A short connect timeout keeps SqlClient's retries against the unreachable server short.
		var lib = new GlbLibSrv { ServerName = "127.0.0.1," + port + ";Connect Timeout=2", MirrorServer = "127.0.0.1," + server.Port, DatabaseName = "ERP", Companyid = 1, ProgramPath = server.Folder + "/" };
		// Connectdb reports false and sets ConHata, yet the next query succeeds because the
		// connection now points at the mirror, as DataSource shows.
		Assert.False(lib.Connectdb());
		Assert.NotEqual("", lib.ConHata);
		Assert.Equal(7, lib.GetScalarValue("SELECT 7"));
		Assert.Contains(server.Port.ToString(), lib.dbGlobal.DataSource);

		// BuildDataSet still returns false on this fallen-back instance, while a normally
		// connected one fills the table with typed columns.
		Assert.False(lib.BuildDataSet("SELECT * FROM STOCK", "STOCK", new DataSet()));
		var data = new DataSet();
		Assert.True(server.Connect().BuildDataSet("SELECT * FROM STOCK", "STOCK", data));
		Assert.Equal(typeof(int), data.Tables["STOCK"].Columns["STOCKID"].DataType);
	}
}
