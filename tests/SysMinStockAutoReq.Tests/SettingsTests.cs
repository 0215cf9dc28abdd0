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
		Assert.Equal("", lib.XmlDegerAl("SYSTEM.XML", "SERVERNAME"));
		lib.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "first");
		lib.XmlDegerYaz("SYSTEM.XML", "DATABASE", "ERP");
		lib.XmlDegerYaz("SYSTEM.XML", "SERVERNAME", "127.0.0.1,1433");
		Assert.Equal("127.0.0.1,1433", lib.XmlDegerAl("SYSTEM.XML", "SERVERNAME"));
		Assert.Equal("ERP", lib.XmlDegerAl("SYSTEM.XML", "DATABASE"));
		Assert.Equal("", lib.XmlDegerAl("SYSTEM.XML", "COMPANYID"));
		Assert.True(File.Exists(Path.Combine(lib.ProgramPath, "SYSTEM.XML")));
	}
}
