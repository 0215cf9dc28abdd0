/*
 * Checks GlbLibSrv's settings files in a fresh temporary folder: XmlDegerYaz and XmlDegerAl keep
 * one value per key in SYSTEM.XML, and GetSystemIni and getsystemini load connection settings from
 * SYSTEM.XML and system.ini.
 */
using System;
using System.IO;
using Xunit;

public class SettingsTests
{
	[Fact]
	public void XmlDegerYazThenXmlDegerAlReadsTheLastValueAndMissingGivesEmpty()
	{
		var lib = new GlbLibSrv { ProgramPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) };
		Directory.CreateDirectory(lib.ProgramPath);
		// A missing key, even before the file exists, reads as an empty string; writing a key
		// again replaces its value.
		Assert.Equal("", lib.XmlDegerAl("SYSTEM.XML", "SERVERNAME"));
		lib.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "first");
		lib.XmlDegerYaz("SYSTEM.XML", "DATABASE", "ERP");
		lib.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "127.0.0.1,1433");
		Assert.Equal("127.0.0.1,1433", lib.XmlDegerAl("SYSTEM.XML", "SERVERNAME"));
		Assert.Equal("ERP", lib.XmlDegerAl("SYSTEM.XML", "DATABASE"));
		Assert.Equal("", lib.XmlDegerAl("SYSTEM.XML", "COMPANYID"));
		Assert.True(File.Exists(Path.Combine(lib.ProgramPath, "SYSTEM.XML")));
	}

	[Fact]
	public void GetSystemIniAndGetsysteminiReadTheirFiles()
	{
		// ProgramPath ends in a slash so that ProgramPath + "system.ini" below lands inside the
		// folder.
		var lib = new GlbLibSrv { ProgramPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/" };
		Directory.CreateDirectory(lib.ProgramPath);
		lib.XmlDegerYaz("SYSTEM.XML", "DATABASE", "ERP");
		lib.XmlDegerYaz("SYSTEM.XML", "COMPANYID", "4");
		lib.XmlDegerYaz("SYSTEM.XML", "VROOT", "Checked");
		Assert.True(lib.GetSystemIni());
		Assert.Equal("ERP", lib.DatabaseName);
		Assert.Equal(4, lib.Companyid);
		Assert.Equal(103, lib.VRoot);

		// getsystemini takes server, database, user, password, company and period from these six
		// lines in that order.
		File.WriteAllLines(lib.ProgramPath + "system.ini", new[] { "server", "db", "user", "pass", "7", "8" });
		Assert.True(lib.getsystemini());
		Assert.Equal(new object[] { "server", "db", "user", "pass", 7, 8 }, new object[] { lib.ServerName, lib.DatabaseName, lib.Sqluser, lib.Sqlpass, lib.Companyid, lib.Cperiodid });
	}
}
