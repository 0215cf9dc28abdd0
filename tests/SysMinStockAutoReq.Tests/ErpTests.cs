/*
 * Exercises GlbLibSrv's ERP routines against the schema loaded into the shared StandIn server:
 * numbering counters, ledger and stock postings raised from a document, name-to-id look-ups,
 * shifts, grades and lots, terminal messages, server time and filling a combo box. The constructor
 * empties every table the tests touch and seeds two COMPANY rows and one STOCK card before
 * connecting the instance under test, so each test starts from the same rows. Tests that post
 * documents create their own document tables and map them through TRANSROOT and ISLEMLER rows
 * first.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Xunit;

/// <summary>GlbLibSrv's ERP jobs against the stand-in loaded with src/Database.</summary>
public class ErpTests : IClassFixture<StandIn>
{
	readonly GlbLibSrv lib;

	public ErpTests(StandIn server)
	{
		var setup = server.Connect();
		foreach (var table in new[] { "COMPANY", "UPSYSPARAM", "DOCUMENTTYPE", "FIELDMAXVALUE", "STOCK", "STOCKTRANS", "ISLEMLER", "TRANSROOT",
			"ACTTRANS", "CASHTRANS", "BANKTRANS", "EXPREVTRANS", "ACTCONTACTS", "BANK", "EMPLOYEE", "PSTOPCAUSE", "PSHIFTTIME",
			"STOCKGRADEDEF", "STOCKGRADE", "STOCKLOTS", "STOCKUNITS", "DCASCEWS", "DCASMSG", "DCASMSGDET", "tbl_tanimlar" })
			setup.RunCommand("DELETE FROM " + table, null);
		// Company 2 names company 1 as its parent; ServerTimeAndPeriod expects Cperiodid 2 and
		// SystemDoviz EUR from these rows.
		setup.RunCommand("INSERT INTO COMPANY VALUES (1, 0, 'EUR')", null);
		setup.RunCommand("INSERT INTO COMPANY VALUES (2, 1, 'EUR')", null);
		// Stock card 10 with unit 3 backs the stock postings, GetStockId, GetUnitId and the grade,
		// lot and unit tests.
		setup.RunCommand("INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO, UNITID) VALUES (1, 10, 'S10', 3)", null);
		lib = server.Connect();
	}

	void Run(string sql) => lib.RunCommand(sql, null);
	DataRowCollection Rows(string sql) => lib.GetDataTable(sql).Rows;

	void Insert(string table, params object[] nameValues) => lib.InsertTable(table, StandIn.Params(lib, nameValues));

	[Fact]
	public void NumberingSharesTheCounterAndCountsUp()
	{
		// GetTableMaxValue_ hands out 1, 2, ... from one counter per table and field;
		// GetNextMaxValue only shows the next number, so after it returns id + 1 the underscore
		// method still returns id + 1.
		Assert.Equal(1, lib.GetTableMaxValue_("STOCKLOTS", "STOCKLOTSID"));
		Assert.Equal(2, lib.GetTableMaxValue_("STOCKLOTS", "STOCKLOTSID"));
		Assert.Equal(3, lib.GetNextMaxValue("STOCKLOTS", "STOCKLOTSID"));
		int id = lib.GetTableMaxValue("STOCKLOTS", "STOCKLOTSID", "");
		Assert.True(id > 2);
		Assert.Equal(id + 1, lib.GetNextMaxValue("STOCKLOTS", "STOCKLOTSID"));
		Assert.Equal(id + 1, lib.GetTableMaxValue_("STOCKLOTS", "STOCKLOTSID"));
		// BANK has no counter and no rows, so GetNextMaxValue gives -1; STOCK's existing id 10
		// makes the filtered GetTableMaxValue return 11 and the next one 12.
		Assert.Equal(-1, lib.GetNextMaxValue("BANK", "BANKID"));
		Assert.Equal(11, lib.GetTableMaxValue("STOCK", "STOCKID", "COMPANYID = 1"));
		Assert.Equal(12, lib.GetNextMaxValue("STOCK", "STOCKID"));

		Run("INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO) VALUES (1, 11, 'FT0099')");
		Run("INSERT INTO STOCK (COMPANYID, STOCKID, STOCKNO) VALUES (1, 12, 'FT0100')");
		// Numbers keep their prefix and width: the highest FT0100 becomes FT0101, the filter on
		// STOCKID 11 sees only FT0099 and gives FT0100, and an empty table starts at the
		// eight-digit 00000001.
		Assert.Equal("FT0101", lib.GetTableMaxNo("STOCK", "STOCKNO", ""));
		Assert.Equal("FT0101", lib.GetTableMaxNo("STOCK", "STOCKNO", "COMPANYID = 1"));
		Assert.Equal("FT0100", lib.GetTableMaxNo("STOCK", "STOCKNO", "STOCKID = 11"));
		Assert.Equal("00000001", lib.GetTableMaxNo("BANK", "BANKNAME", ""));

		Run("INSERT INTO DOCUMENTTYPE VALUES (1, 5, 322, 'A0099')");
		// The number for type 322 and 5 comes from its DOCUMENTTYPE row, is raised by one and
		// written back there; type 315, which has no such row, reads and updates UPSYSPARAM's
		// RECEIPTNO_315 instead.
		Assert.Equal("A0100", lib.GetLastEvrakFisNo_(322, 5));
		Assert.Equal("A0100", Rows("SELECT RECEIPTNO FROM DOCUMENTTYPE")[0][0]);
		Run("INSERT INTO UPSYSPARAM VALUES (1, 2, 'RECEIPTNO_315', 'A1B2')");
		Assert.Equal("AB13", lib.GetLastEvrakFisNo_(315, 0));
		Assert.Equal("AB13", Rows("SELECT PARAMVALUE FROM UPSYSPARAM")[0][0]);
	}

	[Fact]
	public void LedgerPostingsFromADocument()
	{
		Run("CREATE TABLE TAHSILAT (COMPANYID INT, CPERIODID INT, RECEIPTID INT, TRANSTYPE INT, RECEIPTNO NVARCHAR(20), TRANSDATE DATETIME, CURRDATE DATETIME, " +
			"CURRCODE NVARCHAR(10), CURREXC FLOAT, DESCRIPTION NVARCHAR(100), STATUS INT, TOTAL FLOAT, ACTID INT, CASHID INT, BANKID INT)");
		Run("CREATE TABLE TAHSILATITEM (COMPANYID INT, CPERIODID INT, RECEIPTID INT, EXPREVID INT)");
		// The ISLEMLER row for source 407 gives each ledger its transaction type and side: 'A'
		// posts to CREDIT and 'B' to DEBIT, as the checks below show.
		Run("INSERT INTO ISLEMLER (KAYNAK, ACTTRANSTYPE, ACTBA, CASHTRANSTYPE, CASHBA, BANKTRANSTYPE, BANKBA, EXPREVTRANSTYPE, EXPREVBA) " +
			"VALUES (407, 3510, 'A', 3511, 'B', 3512, 'B', 3513, 'A')");
		// Only document 1 posts: document 2's status 4 and document 3's zero total leave no row in
		// any ledger.
		foreach (var (id, status, total) in new[] { (1, 2, 150.0), (2, 4, 80.0), (3, 2, 0.0) })
		{
			Insert("TAHSILAT", "COMPANYID", 1, "CPERIODID", 2, "RECEIPTID", id, "TRANSTYPE", 407, "RECEIPTNO", "T-" + id, "TRANSDATE", new DateTime(2026, 12, 1),
				"CURRDATE", new DateTime(2026, 12, 1), "CURRCODE", "USD", "CURREXC", 1.5, "DESCRIPTION", "Tahsilat", "STATUS", status, "TOTAL", total,
				"ACTID", 301, "CASHID", 4, "BANKID", 5);
			Insert("TAHSILATITEM", "COMPANYID", 1, "CPERIODID", 2, "RECEIPTID", id, "EXPREVID", 77);
		}
		for (int id = 1; id <= 3; id++)
		{
			lib.CariHareketOlustur("TAHSILAT", 407, id);
			lib.KasaHareketOlustur("TAHSILAT", 407, id);
			lib.BankaHareketOlustur("TAHSILAT", 407, id);
			lib.GiderHareketOlustur("TAHSILAT", 407, id);
		}
		// Posting document 1 again adds a second account row numbered ITEMNO 2, so the account
		// ledger has two rows while the others keep one.
		lib.CariHareketOlustur("TAHSILAT", 407, 1);

		var act = Rows("SELECT * FROM ACTTRANS ORDER BY ITEMNO");
		Assert.Equal(2, act.Count);
		Assert.Equal(2, act[1]["ITEMNO"]);
		Assert.Equal(150.0, act[0]["CREDIT"]);
		Assert.Equal(0.0, act[0]["DEBIT"]);
		Assert.Equal(3510, act[0]["TRANSTYPE"]);
		Assert.Equal("T-1", act[0]["ROOTRECEIPTNO"]);
		Assert.Equal("EUR", act[0]["CURRCODE"]);
		var cash = Rows("SELECT * FROM CASHTRANS");
		Assert.Equal(1, cash.Count);
		Assert.Equal(150.0, cash[0]["DEBIT"]);
		Assert.Equal(3511, cash[0]["TRANSTYPE"]);
		Assert.Equal(4, cash[0]["CASHID"]);
		Assert.Equal(1.5, cash[0]["CURREXC"]);
		var bank = Rows("SELECT * FROM BANKTRANS");
		Assert.Equal(1, bank.Count);
		Assert.Equal(150.0, bank[0]["DEBIT"]);
		Assert.Equal(5, bank[0]["BANKID"]);
		Assert.Equal(1.5, bank[0]["CURREXC"]);
		var expense = Rows("SELECT * FROM EXPREVTRANS");
		Assert.Equal(1, expense.Count);
		Assert.Equal(150.0, expense[0]["CREDIT"]);
		Assert.Equal(77, expense[0]["EXPREVID"]);
		Assert.Equal(1.5, expense[0]["CURREXC"]);
	}

	[Fact]
	public void StockPostingsAndATransferByDepot()
	{
		Run("CREATE TABLE IRSALIYE (COMPANYID INT, CPERIODID INT, RECEIPTID INT, TRANSTYPE INT, RECEIPTNO NVARCHAR(20), TRANSDATE DATETIME, ACTID INT, EMPLOYEEID INT, STATUS INT)");
		Run("CREATE TABLE IRSALIYEITEM (COMPANYID INT, CPERIODID INT, RECEIPTID INT, ITEMNO INT, STOCKID INT, QUANTITY FLOAT, TOTAL FLOAT, DESCRIPTION NVARCHAR(100), " +
			"PRICE FLOAT, VAT FLOAT, VATTOTAL FLOAT, DEPOTID INT, NETPRICE FLOAT, DEPOTIDENTRY INT, DEPOTIDEXIT INT)");
		// TRANSROOT tells the stock routine which table holds documents of types 202 and 304;
		// ISLEMLER maps only 202, whose entry gets type 3540.
		Run("INSERT INTO TRANSROOT VALUES (202, 'IRSALIYE')");
		Run("INSERT INTO TRANSROOT VALUES (304, 'IRSALIYE')");
		Run("INSERT INTO ISLEMLER (KAYNAK, STOCKTRANSTYPE, STOCKBA, GIRISMI) VALUES (202, 3540, 'B', 1)");
		foreach (var type in new[] { 202, 304 })
		{
			Insert("IRSALIYE", "COMPANYID", 1, "CPERIODID", 2, "RECEIPTID", 1, "TRANSTYPE", type, "RECEIPTNO", "I-" + type, "TRANSDATE", new DateTime(2026, 12, 2),
				"ACTID", 301, "EMPLOYEEID", 0, "STATUS", 2);
			Insert("IRSALIYEITEM", "COMPANYID", 1, "CPERIODID", 2, "RECEIPTID", 1, "ITEMNO", 1, "STOCKID", 10, "QUANTITY", 4.0, "TOTAL", 40.0, "DESCRIPTION", "Vida",
				"PRICE", 10.0, "VAT", 20.0, "VATTOTAL", 7.2, "DEPOTID", 1, "NETPRICE", 9.0, "DEPOTIDENTRY", 2, "DEPOTIDEXIT", 1);
		}
		// Type 202 books the 4 units as an entry whose TOTAL is quantity times NETPRICE, 4 x 9 =
		// 36, not the line TOTAL of 40; VE_STOCK then shows 4 on hand.
		lib.StokHareketOlustur(202, 1, 1, false);
		lib.StokHareketOlustur(203, 1, 1, true);
		var entry = Rows("SELECT * FROM STOCKTRANS")[0];
		Assert.Equal(4.0, entry["QENTRY"]);
		Assert.Equal(36.0, entry["TOTAL"]);
		Assert.Equal(3540, entry["TRANSTYPE"]);
		Assert.Equal(20.0, entry["VAT"]);
		Assert.Equal(4.0, Rows("SELECT QREM FROM VE_STOCK WHERE STOCKID = 10")[0][0]);

		// Type 304 moves the goods between depots: an entry of 4 into DEPOTIDENTRY 2 and an exit
		// of 4 from DEPOTIDEXIT 1, numbered after the earlier posting; the call with false adds no
		// third row.
		lib.StokHareketOlustur(304, 1, 1, true);
		lib.StokHareketOlustur(304, 1, 1, false);
		var moves = Rows("SELECT * FROM STOCKTRANS WHERE ROOT = 304 ORDER BY ITEMNO");
		Assert.Equal(2, moves.Count);
		Assert.Equal(new object[] { 2, 3549, 4.0, 0.0, 40.0, 2 }, new[] { moves[0]["ITEMNO"], moves[0]["TRANSTYPE"], moves[0]["QENTRY"], moves[0]["QEXIT"], moves[0]["TOTAL"], moves[0]["DEPOTID"] });
		Assert.Equal(new object[] { 3, 3550, 0.0, 4.0, 1 }, new[] { moves[1]["ITEMNO"], moves[1]["TRANSTYPE"], moves[1]["QENTRY"], moves[1]["QEXIT"], moves[1]["DEPOTID"] });

		// Each lot of the item's stock gets its own posting; a lot of another stock on the document does not.
		Run("INSERT INTO STOCKLOTSTRANS VALUES (1, 304, 1, 10, 5, 1), (1, 304, 1, 10, 6, 3), (1, 304, 1, 11, 7, 2)");
		lib.StokHareketOlustur(304, 1, 1, true);
		var lots = Rows("SELECT STOCKLOTSID, QENTRY FROM STOCKTRANS WHERE STOCKLOTSID > 0 ORDER BY ITEMNO");
		Assert.Equal(new object[] { 5, 1.0, 6, 3.0 }, new[] { lots[0][0], lots[0][1], lots[1][0], lots[1][1] });
		Assert.Equal(2, lots.Count);
	}

	[Fact]
	public void LookUps()
	{
		Run("INSERT INTO ACTCONTACTS VALUES (1, 301, 'Acme')");
		Run("INSERT INTO BANK VALUES (1, 5, 'Ziraat')");
		Run("INSERT INTO EMPLOYEE VALUES (1, 'E07', 'Ayşe')");
		Run("INSERT INTO PSTOPCAUSE VALUES (1, 4, 'D01', 'Arıza', 10)");
		// Misses return a fixed value rather than throwing: 0 for ids, an empty string for names
		// and numbers, -999 for GetPSTOPCAUSEID and -1 for Locate.
		Assert.Equal(301, lib.GetActId("Acme"));
		Assert.Equal(0, lib.GetActId("Nobody"));
		Assert.Equal(5, lib.GetBankId("Ziraat"));
		Assert.Equal("E07", lib.GetEmployeeNO("Ayşe"));
		Assert.Equal("", lib.GetEmployeeNO("Nobody"));
		Assert.Equal(10, lib.GetStockId("S10"));
		Assert.Equal(3, lib.GetUnitId(10));
		Assert.Equal(0, lib.GetUnitId(999));
		Assert.Equal(5, lib.GetTblId("BANK", "BANKNAME", "Ziraat", "BANKID"));
		Assert.Equal(0, lib.GetTblId("BANK", "BANKNAME", "Nobody", "BANKID"));
		Assert.True(lib.AlanVarmi("STOCK", "STOCKNO"));
		Assert.False(lib.AlanVarmi("STOCK", "NOSUCHFIELD"));
		Assert.Equal(4, lib.GetPSTOPCAUSEID("D01"));
		Assert.Equal(-999, lib.GetPSTOPCAUSEID("X"));
		Assert.Equal("Arıza", lib.GetPSTOPCAUSENAME("D01"));
		Assert.Equal("", lib.GetPSTOPCAUSENAME("X"));
		var banks = lib.GetDataTable("SELECT * FROM BANK");
		Assert.Equal(0, lib.Locate(banks, "BANKNAME", "Ziraat"));
		Assert.Equal(-1, lib.Locate(banks, "BANKNAME", "Nobody"));
	}

	void Shift(int id, string name, TimeSpan start, TimeSpan finish) =>
		Insert("PSHIFTTIME", "COMPANYID", 1, "PSHIFTTIMEID", id, "SHIFT", name, "STARTTIME", new DateTime(1900, 1, 1) + start, "FINISHTIME", new DateTime(1900, 1, 1) + finish, "STATUS", 2);

	[Fact]
	public void ShiftsByDayAndAcrossMidnight()
	{
		var now = DateTime.Now.TimeOfDay;
		var hour = TimeSpan.FromHours(1);
		// The window around now is clamped to the same day, ending two minutes before midnight so
		// the next shift can start a minute later and still fall on that day.
		var end = TimeSpan.FromHours(24) - TimeSpan.FromMinutes(2);
		var later = now + hour < end ? now + hour : end;
		Shift(1, "1", now > hour ? now - hour : TimeSpan.Zero, later);
		Assert.Equal(1, lib.GetVardiyaRef("1", "1"));
		Assert.Equal("1", lib.GetVardiya(1));
		Assert.Equal("1", lib.GetYeniVardiya("2", "1"));
		Assert.True(lib.GetVardiyaDogrumu("1", "1"));
		// VardiyaDegisimZamanimi is false for the shift now running and true for another shift
		// name.
		Assert.False(lib.VardiyaDegisimZamanimi("1"));
		Assert.True(lib.VardiyaDegisimZamanimi("2"));

		// A shift that starts after it ends crosses midnight; now falls in its part after midnight.
		Run("DELETE FROM PSHIFTTIME");
		// Starting one minute after it ends, this shift covers the whole day except that minute;
		// now lies before later, so it falls in the part after midnight, where GetVardiya finds no
		// name.
		Shift(2, "2", later + TimeSpan.FromMinutes(1), later);
		Assert.Equal(2, lib.GetVardiyaRef("2", "1"));
		Assert.Equal(0, lib.GetVardiyaRef("1", "1"));
		Assert.Equal("2", lib.GetYeniVardiya("1", "1"));
		Assert.True(lib.GetVardiyaDogrumu("2", "1"));
		Assert.False(lib.GetVardiyaDogrumu("1", "1"));
		Assert.Equal("", lib.GetVardiya(1));
	}

	[Fact]
	public void GradesLotsAndUnits()
	{
		// GradeEkle and StokLotEkle return the existing id when the same name or lot number comes
		// again and add a row only for a new one.
		int grade = lib.GradeEkle(10, "A kalite");
		Assert.Equal(grade, lib.GradeEkle(10, "A kalite"));
		Assert.Equal(1, Rows("SELECT * FROM STOCKGRADEDEF").Count);
		Assert.Equal(1, Rows("SELECT * FROM STOCKGRADE WHERE STOCKID = 10").Count);
		Assert.NotEqual(grade, lib.GradeEkle(10, "B kalite"));

		int lot = lib.StokLotEkle(10, grade, "LOT1", "", "B1", new DateTime(2026, 12, 1), "", 1);
		Assert.Equal(lot, lib.StokLotEkle(10, grade, "LOT1", "", "B1", new DateTime(2026, 12, 1), "", 1));
		Assert.NotEqual(lot, lib.StokLotEkle(10, grade, "LOT2", "", "B1", new DateTime(2026, 12, 1), "", 1));
		Assert.Equal("B1", Rows("SELECT BATCHNO FROM STOCKLOTS WHERE STOCKLOTSID = " + lot)[0][0]);

		Run("INSERT INTO STOCKUNITS VALUES (1, 10, 1, 12, 1)");
		Run("INSERT INTO STOCKUNITS VALUES (1, 10, 2, 1, 6)");
		// Stock 10's STOCKUNITS rows drive the conversions; unit 5, with no row, gives 0.
		Assert.Equal(144, lib.StokBirimCevir(10, 2, 12));
		Assert.Equal(2, lib.StokBirimCevir(10, 3, 12));
		Assert.Equal(0, lib.StokBirimCevir(10, 5, 12));
	}

	[Fact]
	public void TerminalMessagesGoToTheWorkstationsDevice()
	{
		// DCASCEWS links workstation 7 to device 900; workstation 8 has no link, so its message is
		// refused and stores nothing.
		Run("INSERT INTO DCASCEWS VALUES (1, 7, 900)");
		Assert.True(lib.DcasMesajEkle(7, "Hat durdu", true, 42));
		Assert.False(lib.DcasMesajEkle(8, "Hat durdu", true, 42));
		var message = Rows("SELECT * FROM DCASMSG");
		Assert.Equal(1, message.Count);
		Assert.Equal("Hat durdu", message[0]["MESSAGE"]);
		var delivery = Rows("SELECT * FROM DCASMSGDET")[0];
		Assert.Equal(message[0]["DCASMSGID"], delivery["DCASMSGID"]);
		Assert.Equal(900, delivery["DEVICEID"]);
		Assert.Equal(42, delivery["PID"]);
		Assert.Equal(true, delivery["PIDREFRESH"]);
	}

	[Fact]
	public void ServerTimeAndPeriod()
	{
		Assert.Equal(2, lib.Cperiodid);
		Assert.Equal("EUR", lib.SystemDoviz);
		lib.SetServerSnFarki();
		Assert.True(lib.ServerZamanAldi);
		Assert.InRange(lib.ServerSnFarki, -5, 5);
		Assert.InRange((lib.GetRealSrvDate() - DateTime.Now).TotalSeconds, -5, 5);
		// GetDateTime drops milliseconds, GetDateTimeMs keeps them, and GetDate keeps only the
		// day.
		Assert.Equal(0, lib.GetDateTime().Millisecond);
		Assert.InRange((lib.GetDateTimeMs() - DateTime.Now).TotalSeconds, -5, 5);
		Assert.Equal(DateTime.Today, lib.GetDate());
	}

	[Fact]
	public void ComboDoldurFillsTheCodeList()
	{
		Run("INSERT INTO tbl_tanimlar VALUES (1, 'K1', 'Birinci', 5)");
		Run("INSERT INTO tbl_tanimlar VALUES (2, 'K2', 'Başka', 6)");
		// The combo sits on a Form so its data binding has a context for SelectedValue to follow.
		using (var form = new Form())
		{
			var combo = new ComboBox();
			form.Controls.Add(combo);
			// Only rows whose last value is 5 are listed, after a "Seçiniz" entry; each shows
			// code-name and carries the row's id as its value.
			lib.ComboDoldur(combo, 5);
			Assert.Equal(2, combo.Items.Count);
			Assert.Equal("Seçiniz", combo.GetItemText(combo.Items[0]));
			Assert.Equal("K1-Birinci", combo.GetItemText(combo.Items[1]));
			combo.SelectedIndex = 1;
			Assert.Equal(1, combo.SelectedValue);
		}
	}
}
