/*
 * Runs the Windows service against the shared StandIn server: each test seeds stock cards,
 * optional on-hand stock, open orders and request items, ticks the service and reads back the
 * REQUEST and REQUESTITEM rows it raised. The constructor writes SYSTEM.XML for OnStart, clears
 * the log and tables, and seeds the receipt counter and number the next request takes.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

/// <summary>The service as the program joins it: OnStart reads SYSTEM.XML from Application.StartupPath,
/// the timer's tick raises the requests, OnPause/OnContinue/OnStop control the timer.</summary>
public class ServiceTests : IClassFixture<StandIn>
{
	/// <summary>
	/// Reaches the private timer and timer_Elapsed through reflection so a test can tick the
	/// service directly.
	/// </summary>
	class Service : SysMinStockAutoReq.WindowsService
	{
		static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		public System.Timers.Timer Timer => (System.Timers.Timer)typeof(SysMinStockAutoReq.WindowsService).GetField("timer", Private).GetValue(this);
		/// <summary>
		/// The interval is set after OnStart, so with an hour no tick fires by itself during a
		/// test.
		/// </summary>
		public void Start(double interval) { OnStart(new string[0]); Timer.Interval = interval; }
		public void Tick() => typeof(SysMinStockAutoReq.WindowsService).GetMethod("timer_Elapsed", Private).Invoke(this, new object[] { null, null });
		public void Pause() => OnPause();
		public void Continue() => OnContinue();
		public new void Stop() => OnStop();
	}

	readonly GlbLibSrv db;
	readonly string logFile = Path.Combine(Application.StartupPath, "BellavexEntegrasyon.log");

	public ServiceTests(StandIn server)
	{
		var settings = new GlbLibSrv { ProgramPath = Application.StartupPath };
		settings.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "127.0.0.1," + server.Port);
		settings.XmlDegerYaz("SYSTEM.XML", "DATABASE", "ERP");
		settings.XmlDegerYaz("SYSTEM.XML", "COMPANYID", "1");
		File.Delete(logFile);
		db = server.Connect();
		foreach (var table in new[] { "COMPANY", "UPSYSPARAM", "FIELDMAXVALUE", "STOCK", "STOCKTRANS", "ORDERS", "ORDERSITEM", "REQUEST", "REQUESTITEM" })
			db.RunCommand("DELETE FROM " + table, null);
		db.RunCommand("INSERT INTO COMPANY (COMPANYID, PARENTID, CURRCODE) VALUES (1, 0, 'TL')", null);
		db.RunCommand("INSERT INTO COMPANY (COMPANYID, PARENTID, CURRCODE) VALUES (2, 1, 'TL')", null);
		db.RunCommand("INSERT INTO UPSYSPARAM VALUES (1, 2, 'RECEIPTNO_322', 'TLP000041')", null);
		// Counter 7 and number TLP000041 mean the next request gets receipt id 8 and TLP000042.
		db.RunCommand("INSERT INTO FIELDMAXVALUE VALUES ('REQUEST', 'RECEIPTID', 7)", null);
	}

	void Card(int id, double min, double minOrder, int status = 2, double onHand = 0)
	{
		db.RunCommand($"INSERT INTO STOCK VALUES (1, {id}, 'S{id}', 'Card {id}', 1, 3, 'TL', {min}, {minOrder}, {status})", null);
		// On-hand stock comes only from this STOCKTRANS entry; cards with none start at zero.
		if (onHand != 0)
			db.RunCommand($"INSERT INTO STOCKTRANS (COMPANYID, CPERIODID, STOCKID, TRANSDATE, ITEMNO, QENTRY, QEXIT) VALUES (1, 2, {id}, '2026-01-01', 1, {onHand}, 0)", null);
	}

	static void Ticks(int count)
	{
		var service = new Service();
		service.Start(3600000);
		for (int i = 0; i < count; i++) service.Tick();
		service.Stop();
	}

	/// <summary>
	/// DQUANTITY = 0 leaves out the request items the tests seed with DQUANTITY 1.
	/// </summary>
	DataTable Items() => db.GetDataTable("SELECT * FROM REQUESTITEM WHERE DQUANTITY = 0 ORDER BY RECEIPTID, ITEMNO");
	int Requests() => db.GetDataTable("SELECT * FROM REQUEST").Rows.Count;

	[Fact]
	public void ACardBelowItsMinimumGetsARequest()
	{
		// On hand 4 against minimum 12 leaves 8 short; rounded up to the order quantity 5 that
		// becomes 10.
		Card(10, 12, 5, onHand: 4);
		Ticks(1);

		var request = db.GetDataTable("SELECT * FROM REQUEST").Rows;
		Assert.Equal(1, request.Count);
		Assert.Equal(322, request[0]["TRANSTYPE"]);
		Assert.Equal(8, request[0]["RECEIPTID"]);
		Assert.Equal(2, request[0]["CPERIODID"]);
		Assert.Equal("TLP000042", request[0]["RECEIPTNO"]);
		Assert.Equal("TLP000042", request[0]["DOCUMENTNO"]);
		Assert.Equal("TLP000042", db.GetDataTable("SELECT PARAMVALUE FROM UPSYSPARAM").Rows[0][0]);
		var item = Items().Rows;
		Assert.Equal(1, item.Count);
		Assert.Equal(10, item[0]["STOCKID"]);
		Assert.Equal(8, item[0]["RECEIPTID"]);
		Assert.Equal(1, item[0]["ITEMNO"]);
		Assert.Equal(3, item[0]["UNITID"]);
		Assert.Equal(10.0, item[0]["QUANTITY"]);
		string log = File.ReadAllText(logFile);
		Assert.Contains("1-iŞLEM bAŞLADI", log);
		Assert.Contains("2-iŞLEM bİTTİ", log);
	}

	[Fact]
	public void QuantitiesRoundUpAndStockOrdersAndRequestsCountAgainstTheShortage()
	{
		Card(1, 7, 5);
		Card(2, 3, 5);
		Card(3, 20, 1, onHand: 5);
		db.RunCommand("INSERT INTO ORDERS VALUES (1, 1, 203)", null);
		db.RunCommand("INSERT INTO ORDERSITEM VALUES (1, 1, 1, 3, 6, 1)", null);
		db.RunCommand("INSERT INTO ORDERS VALUES (1, 2, 103)", null);
		db.RunCommand("INSERT INTO ORDERSITEM VALUES (1, 2, 1, 3, 9, 0)", null);
		db.RunCommand("INSERT INTO REQUESTITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, QUANTITY, DQUANTITY) VALUES (1, 2, 1, 1, 3, 5, 1)", null);
		// Card 1 needs 7, rounded up to 10; card 2 needs 3, rounded up to 5; card 3 is 15 short
		// and the open orders and request item bring it to 6. The second tick raises no new
		// request, as the first one's items now count against each shortage.
		Ticks(2);

		var items = db.GetDataTable("SELECT STOCKID, QUANTITY FROM REQUESTITEM WHERE RECEIPTID = 8 ORDER BY STOCKID").Rows;
		Assert.Equal(3, items.Count);
		Assert.Equal(10.0, items[0]["QUANTITY"]);
		Assert.Equal(5.0, items[1]["QUANTITY"]);
		Assert.Equal(6.0, items[2]["QUANTITY"]);
		Assert.Equal(1, Requests());
	}

	[Fact]
	public void TenCardsATickAndOnlyActiveCardsWithAnOrderQuantity()
	{
		for (int id = 1; id <= 12; id++) Card(id, 2, 1);
		Card(13, 2, 1, status: 1);
		Card(14, 2, 0);
		// Card 13 is not at status 2 and card 14 has no order quantity, so neither is requested;
		// ten cards go in the first request, the other two in the second, and the third tick adds
		// nothing.
		Ticks(1);
		Assert.Equal(10, Items().Rows.Count);
		Ticks(1);
		Assert.Equal(12, Items().Rows.Count);
		Assert.Equal(0, db.GetDataTable("SELECT * FROM REQUESTITEM WHERE STOCKID > 12").Rows.Count);
		Ticks(1);
		Assert.Equal(2, Requests());
	}

	[Fact]
	public void AFailedInsertLeavesNoRequestAndIsLogged()
	{
		Card(1, 5, 1);
		// This item already holds receipt 8, item 1, the slot the new request would take, so its
		// insert fails and the whole request is rolled back.
		db.RunCommand("INSERT INTO REQUESTITEM (COMPANYID, CPERIODID, RECEIPTID, ITEMNO, STOCKID, QUANTITY, DQUANTITY) VALUES (1, 2, 8, 1, 99, 1, 1)", null);
		Ticks(1);
		Assert.Equal(0, Requests());
		Assert.Contains("insertRequest :", File.ReadAllText(logFile));
		// The receipt id and number were taken inside the transaction, so they were rolled back too.
		Assert.Equal(7, db.GetDataTable("SELECT MAXVALUE FROM FIELDMAXVALUE").Rows[0][0]);
		Assert.Equal("TLP000041", db.GetDataTable("SELECT PARAMVALUE FROM UPSYSPARAM").Rows[0][0]);
	}

	[Fact]
	public void NoRequestsWhilePausedAndAgainAfterContinue()
	{
		Card(1, 5, 1);
		var service = new Service();
		// Pausing stops the timer, so a 100 ms interval set during the pause raises nothing until
		// Continue; the loop then waits up to about five seconds for the request.
		service.Start(5000);
		service.Pause();
		service.Timer.Interval = 100;
		Thread.Sleep(1000);
		Assert.Equal(0, Requests());
		service.Continue();
		for (int i = 0; i < 50 && Requests() == 0; i++) Thread.Sleep(100);
		service.Stop();
		Assert.Equal(1, Requests());

		// A run that another writer's transaction holds up is still going when the service pauses,
		// then when it stops: it ends, and leaves the timer off.
		service = new Service();
		service.Start(3600000);
		Card(2, 5, 1);
		HeldTick(service, service.Pause);
		Assert.False(service.Timer.Enabled);
		service.Continue();
		Card(3, 5, 1);
		HeldTick(service, service.Stop);
		Assert.Equal(3, Requests());
	}

	void HeldTick(Service service, Action control)
	{
		// The open transaction holds the FIELDMAXVALUE row the tick takes its receipt id from, so
		// the tick blocks until the commit and control runs while it is in progress.
		db.BeginTransaction();
		db.RunCommand("UPDATE FIELDMAXVALUE SET MAXVALUE = MAXVALUE", null);
		var run = Task.Run(() => service.Tick());
		Thread.Sleep(500);
		control();
		db.CommitTransaction();
		run.Wait();
	}
}
