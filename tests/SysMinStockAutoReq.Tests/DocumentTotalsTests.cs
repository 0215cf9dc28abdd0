/*
 * Checks GlbLibSrv's document arithmetic on in-memory DataTables with no database. BaslikHesapla
 * fills a header row's sums and each line's net, VAT, discount and currency fields from the lines'
 * totals and rates and the header's discount, and the rounding helpers settle the last cent.
 */
using System;
using System.Data;
using Xunit;

public class DocumentTotalsTests
{
	static DataTable Table(params string[] doubles)
	{
		var t = new DataTable();
		foreach (var name in doubles) t.Columns.Add(name, typeof(double));
		return t;
	}

	static DataRow Header()
	{
		var t = Table("PRODUCTSUM", "DISCOUNTTOTAL1", "DISCOUNT1", "DISCOUNT2", "DISCOUNTTOTAL2", "DISCOUNTSUM", "BREAKTOTAL", "VATSUM",
			"TAXPRIVATESUM", "TAKEUPDIV", "TAKEUPMULT", "TAKEUPTAXSUM", "STOPAJRATE", "STOPAJ", "TOTAL", "ROTATETOTAL", "CURREXC", "CURRTOTAL");
		t.Columns.Add("CURRCODE", typeof(string));
		t.Columns.Add("DUEDATE", typeof(DateTime));
		var h = t.NewRow();
		// Every double column starts at 0 so the sums never meet DBNull; only currency, rate,
		// header discount and due date get real values.
		foreach (DataColumn c in t.Columns) if (c.DataType == typeof(double)) h[c] = 0d;
		h["CURRCODE"] = "USD";
		h["CURREXC"] = 2d;
		h["DISCOUNT1"] = 10d;
		h["DUEDATE"] = new DateTime(2026, 6, 1);
		t.Rows.Add(h);
		return h;
	}

	/// <summary>100 at 20% VAT with a 10% line discount, and 110 VAT-inclusive at 10%.</summary>
	static DataTable Lines(bool withPrice)
	{
		var t = Table("TOTAL", "DISCOUNT1", "DISCOUNT2", "DISCOUNT3", "DISCOUNT4", "DISCOUNT5", "DISCOUNT6", "VAT", "NETTOTAL", "QUANTITY", "NETPRICE",
			"TAXPRIVATE", "TAXPRIVATETOTAL", "VATTOTAL", "DISCOUNTTOTAL", "CURREXC", "DISCOUNTCURRTOTAL", "CURRTOTAL");
		t.Columns.Add("VATINOUT", typeof(bool));
		t.Columns.Add("QTYSELECT", typeof(string));
		t.Columns.Add("DUEDATE", typeof(DateTime));
		if (withPrice) t.Columns.Add("PRICE", typeof(double));
		foreach (var (total, discount, vat, quantity, inclusive, price) in new[] { (100d, 10d, 20d, 2d, false, 60d), (110d, 0d, 10d, 1d, true, 110d) })
		{
			var r = t.NewRow();
			foreach (DataColumn c in t.Columns) if (c.DataType == typeof(double)) r[c] = 0d;
			r["TOTAL"] = total; r["DISCOUNT1"] = discount; r["VAT"] = vat; r["QUANTITY"] = quantity; r["VATINOUT"] = inclusive;
			r["CURREXC"] = 2d; r["QTYSELECT"] = ""; r["DUEDATE"] = new DateTime(1900, 1, 1);
			if (withPrice) r["PRICE"] = price;
			t.Rows.Add(r);
		}
		return t;
	}

	[Fact]
	public void BaslikHesaplaTotalsTwoRatesDiscountsAndAnInclusiveLine()
	{
		var lib = new GlbLibSrv();
		var header = Header();
		var lines = Lines(true);
		lib.BaslikHesapla(ref header, ref lines);

		Assert.Equal(210, (double)header["PRODUCTSUM"], 6);
		Assert.Equal(30, (double)header["DISCOUNTSUM"], 6);
		Assert.Equal(25.2, (double)header["VATSUM"], 6);
		// TOTAL 196.2 is the nets 81 + 90 plus VATSUM 25.2; the checks at the end compare the
		// header with the line sums.
		Assert.Equal(196.2, (double)header["TOTAL"], 6);
		Assert.Equal(108.1, (double)header["CURRTOTAL"], 6);
		Assert.Equal(81, (double)lines.Rows[0]["NETTOTAL"], 6);
		Assert.Equal(90, (double)lines.Rows[1]["NETTOTAL"], 6);
		Assert.Equal(16.2, (double)lines.Rows[0]["VATTOTAL"], 6);
		Assert.Equal(9, (double)lines.Rows[1]["VATTOTAL"], 6);
		Assert.Equal(9.5, (double)lines.Rows[0]["DISCOUNTCURRTOTAL"], 6);
		Assert.Equal(new DateTime(2026, 6, 1), lines.Rows[0]["DUEDATE"]);
		double net = 0, vat = 0;
		foreach (DataRow r in lines.Rows) { net += (double)r["NETTOTAL"]; vat += (double)r["VATTOTAL"]; }
		Assert.Equal((double)header["VATSUM"], vat, 6);
		Assert.Equal((double)header["TOTAL"], net + vat, 6);
	}

	[Fact]
	public void WithoutAPriceColumnTheForeignTotalTakesTotal()
	{
		var lib = new GlbLibSrv();
		var header = Header();
		var lines = Lines(false);
		lib.BaslikHesapla(ref header, ref lines);
		Assert.Equal(196.2, (double)header["TOTAL"], 6);
		// Without PRICE the currency total is TOTAL divided by CURREXC: 196.2 / 2 = 98.1.
		Assert.Equal(98.1, (double)header["CURRTOTAL"], 6);
	}

	[Fact]
	public void RoundingDecidesTheCent()
	{
		var lib = new GlbLibSrv();
		// MyRound rounds halves up at two decimals, 1.235 to 1.24, and leaves a large whole number
		// as it is.
		Assert.Equal(1.24, lib.MyRound(1.235));
		Assert.Equal(1.23, lib.MyRound(1.234));
		Assert.Equal(25000000, lib.MyRound(25000000));
		Assert.Equal(2.35, lib.CutRound(2.345, 2));
		Assert.Equal(2.34, lib.CutRound(2.344, 2));
		// Discounts chain: 10% of 100 is 10, then 5% of the remaining 90 is 4.5, giving 14.5; for
		// 10.05 the two 10% steps give 1.005 + 0.9045 = 1.9095, rounded to 1.91.
		Assert.Equal(14.5, lib.IskontoBul(100, new double[] { 10, 5 }));
		Assert.Equal(1.91, lib.IskontoBul(10.05, new double[] { 10, 10 }));
	}
}
