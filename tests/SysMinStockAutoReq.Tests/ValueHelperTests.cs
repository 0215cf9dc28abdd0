/*
 * Checks the helpers of a GlbLibSrv field: lenient parsing of strings and database fields,
 * rounding, second counts turned into day/hour/minute text, date conversions, character
 * replacement, padding, the GetSifre round trip, DataTable rows turned into SqlParameter lists,
 * row copying, the log file and image encoding. Only the logging test sets state on the instance:
 * ProgramPath, which it points at a fresh temporary folder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

public class ValueHelperTests
{
	readonly GlbLibSrv lib = new GlbLibSrv();

	[Fact]
	public void BadInputBecomesZeroEmptyOrTheSentinel()
	{
		// Unparseable, null and DBNull input never throws here. Numbers fall back to zero,
		// booleans to false, and the two date parsers fall back to different defaults.
		Assert.Equal(0, lib.FieldToFloat("abc"));
		Assert.Equal(0, lib.FieldToFloat(null));
		Assert.Equal(0, lib.FieldToInt(DBNull.Value));
		Assert.Equal(0, lib.StrToInt("x"));
		Assert.Equal(0, lib.StrToFloat(""));
		Assert.Equal(0m, lib.StrToDecimal("x"));
		Assert.False(lib.StrToBool("x"));
		Assert.False(lib.FieldToBoolean(DBNull.Value));
		Assert.Equal(new DateTime(1900, 1, 1), lib.FieldToDateTime("x"));
		Assert.Equal(new DateTime(1900, 1, 1), lib.FieldToDateTime(DBNull.Value));
		Assert.Equal(DateTime.MinValue, lib.StrToDateTime("x"));
		Assert.Equal("", lib.GetTarihFormatliSn(""));
		Assert.Equal("", lib.GetSifre("", "E"));
	}

	[Fact]
	public void IntegersRoundThroughTheFormat()
	{
		// Both cases round up, so 2.5 giving 3 shows that halves go away from zero rather than to
		// the even neighbour.
		Assert.Equal(3, lib.StrToInt("2.6"));
		Assert.Equal(3, lib.FieldToInt(2.5));
	}

	[Fact]
	public void DatesTimesAndText()
	{
		// 90061 seconds is 86400 + 3600 + 60 + 1, one of each unit. The Dk variant drops the
		// seconds part.
		Assert.Equal("1 g 1 sa 1 dk 1 sn", lib.GetTarihFormatliSn("90061"));
		Assert.Equal("1 g 1 sa 1 dk", lib.GetTarihFormatliDk("90061"));
		// Leading units that are zero are left out, and the expected text keeps a leading space.
		Assert.Equal(" 2 dk", lib.GetTarihFormatliSn("120"));
		Assert.Equal(2, lib.DateTimeToInt(new DateTime(1900, 1, 1)));
		var day = new DateTime(2026, 12, 13, 17, 5, 0);
		// Only the date part comes back, so the integer form carries no time of day.
		Assert.Equal(day.Date, lib.IntToDateTime(lib.DateTimeToInt(day)));
		Assert.Equal(3661, lib.TimeToInt(new DateTime(2026, 1, 1, 1, 1, 1)));
		Assert.Equal("Isik Guc Sogus iI", lib.TurkceToEng("Işık Güç Soğuş ıİ"));
		Assert.Equal("00042", lib.BasaSifirEkle("42", 5));
		// Input already longer than the width is returned unchanged, not cut.
		Assert.Equal("123456", lib.BasaSifirEkle("123456", 5));
		Assert.Equal("**7", lib.BasaKarakterEkle("7", "*", 3));
		string hidden = lib.GetSifre("Parola1", "E");
		Assert.NotEqual("Parola1", hidden);
		Assert.Equal("Parola1", lib.GetSifre(hidden, "D"));
	}

	[Fact]
	public void TablesToParametersAndFieldCopies()
	{
		var t = new DataTable();
		t.Columns.Add("ID", typeof(int));
		t.Columns.Add("NAME", typeof(string));
		t.Columns.Add("QTY", typeof(double));
		t.Columns.Add("ACTIVE", typeof(bool));
		t.Columns.Add("DAY", typeof(DateTime));
		t.Rows.Add(1, "first", 1.5, true, new DateTime(2026, 3, 4));
		t.Rows.Add(2, "second", 2.5, false, new DateTime(1900, 1, 1));
		t.Rows.Add(3, "third", 3.5, true, new DateTime(2026, 3, 5));

		// Without a row index the first row is used, giving one parameter per column in column
		// order, each named with an @ prefix.
		var all = lib.DataTableToArrayList(t, "T");
		Assert.Equal(5, all.Count);
		Assert.Equal("@NAME", ((SqlParameter)all[1]).ParameterName);
		Assert.Equal("first", ((SqlParameter)all[1]).Value);
		Assert.Equal(1.5, ((SqlParameter)all[2]).Value);

		var second = lib.DataTableToArrayList(t, "T", 1);
		Assert.Equal(4, second.Count);
		Assert.Equal(2, ((SqlParameter)second[0]).Value);
		Assert.Equal("second", ((SqlParameter)second[1]).Value);
		Assert.Equal(false, ((SqlParameter)second[3]).Value);
		Assert.Equal(new DateTime(2026, 3, 5), ((SqlParameter)lib.DataTableToArrayList(t, "T", 2)[4]).Value);

		var dest = new DataTable();
		dest.Columns.Add("ID", typeof(int));
		dest.Columns.Add("NOTE", typeof(string));
		var row = dest.Rows.Add(9, "old");
		// Columns are matched by name, so NOTE, which the source lacks, ends up empty rather than
		// keeping "old".
		lib.KarsilikliAlanYaz(t, dest, t.Rows[2], row);
		Assert.Equal(3, row["ID"]);
		Assert.Equal("", row["NOTE"]);
	}

	[Fact]
	public void WriteLogAndExceptionLogAppendToTheLogBesideTheProgram()
	{
		lib.ProgramPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
		Directory.CreateDirectory(lib.ProgramPath);
		lib.WriteLog("first line");
		lib.WriteLog("second line");
		try { throw new InvalidOperationException("broken"); }
		catch (Exception e) { lib.ExceptionLog(e, false, "while testing"); }

		var lines = File.ReadAllLines(lib.ProgramPath + "BellavexEntegrasyon.log");
		// Each entry starts with a day.month.year hour:minute:second stamp. ExceptionLog writes
		// its text line, then a line with the exception type, message and calling method.
		Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d first line$", lines[0]);
		Assert.EndsWith(" second line", lines[1]);
		Assert.EndsWith(" while testing", lines[2]);
		Assert.Contains("Exception broken Hata : Sayı : 1", lines[3]);
		Assert.Contains("Metod : WriteLogAndExceptionLogAppendToTheLogBesideTheProgram", lines[3]);
		// The test passes only if writing into a folder that does not exist raises no exception.
		new GlbLibSrv { ProgramPath = lib.ProgramPath + "missing/" }.WriteLog("nowhere to write");
	}

	[Fact]
	public void ImageToByteArrayGivesGifBytes()
	{
		using (var bitmap = new Bitmap(4, 4))
		{
			bitmap.SetPixel(1, 1, Color.Red);
			var bytes = lib.imageToByteArray(bitmap);
			Assert.Equal("GIF8", Encoding.ASCII.GetString(bytes, 0, 4));
			using (var back = new Bitmap(new MemoryStream(bytes)))
				Assert.Equal(4, back.Width);
		}
	}
}
