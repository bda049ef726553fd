/*
 * xUnit tests that drive PrinterApi against one temporary folder set up in the static constructor.
 * Each test makes its own printer subfolder through Printer, optionally seeded with settings and
 * status files, then checks return values, ref outputs and the files left behind. Because
 * PrinterApi keeps static state, parallel runs are turned off for the whole assembly.
 */
using System;
using System.IO;
using Microsoft.Win32;
using UpdSdk;
using Xunit;

// PrinterApi keeps its settings in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PrinterApiTests
{
	// The hosts' part, done once: Mono's registry and the spooler stand-in's printers in a
	// temporary folder, INSTALL_DIR pointing there as the driver's installer would set it.
	static readonly string Dir = Path.Combine(Path.GetTempPath(), "updsdk-tests-" + Guid.NewGuid().ToString("N")) + "/";

	/// <summary>
	/// Runs once, before the first test, so the environment variables and the INSTALL_DIR value are
	/// in place before any PrinterApi call.
	/// </summary>
	static PrinterApiTests()
	{
		Directory.CreateDirectory(Dir);
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Dir + "registry");
		Environment.SetEnvironmentVariable("WINSPOOL_DIR", Dir);
		using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"software\VelnerixElec\VelnerixUtilityPrinterDriver"))
		{
			key.SetValue("INSTALL_DIR", Dir);
		}
	}

	/// <summary>
	/// Files are written only when given, and they overwrite earlier content, so a reused name such
	/// as "status" starts each theory row fresh. It returns the name for use as the printer
	/// argument.
	/// </summary>
	static string Printer(string name, string ini = null, string status = null)
	{
		Directory.CreateDirectory(Dir + name);
		if (ini != null) File.WriteAllText(Dir + name + "/current_setting.ini", ini);
		if (status != null) File.WriteAllText(Dir + name + "/status", status);
		return name;
	}

	static string Ini(string printer)
	{
		return File.ReadAllText(Dir + printer + "/current_setting.ini");
	}

	/// <summary>
	/// Every format key has a distinct value from 1 to 14, so a swapped field shows up. Each macro
	/// line is a count followed by that many values: "3,29,86,1" holds three values, and "0" holds
	/// none.
	/// </summary>
	const string FullIni = "initialize=1\npaper=2\nwidth=3\nreverse=4\ndensity=5\ncompress=6\nwatermark=7\njournal=8\n"
		+ "autores=9\nfirst=10\nremote=11\nmail=12\ntimeout=13\nmode=14\n"
		+ "docstartmacro=2,27,100\ndocendmacro=0\njobstartmacro=3,29,86,1\njobendmacro=1,10\n";

	[Fact]
	public void GetApiVersionIs203()
	{
		Assert.Equal(203, PrinterApi.GetApiVersion());
	}

	[Fact]
	public void SetDriverFormatWritesEveryFieldAndKeepsTheMacros()
	{
		string printer = Printer("settings", FullIni);
		// Values 21 to 34 all differ from the file's, so each one must really be written.
		UpdDriverFormat df = new UpdDriverFormat { Initialize = 21, PaperSetting = 22, PaperWidth = 23, ReversePrint = 24,
			Density = 25, Compress = 26, WaterMark = 27, E_journal = 28, Autores = 29, First = 30, Remote = 31,
			Mail = 32, Timeout = 33, Mode = 34 };
		Assert.True(PrinterApi.SetDriverFormat(printer, ref df));

		UpdDriverFormat read = new UpdDriverFormat();
		Assert.True(PrinterApi.GetDriverFormat(printer, ref read));
		Assert.Equal(df, read);
		// Line endings are normalized so the check holds for CRLF or LF output. The ending shows
		// that all four macro lines survive after the mode line, unchanged.
		Assert.EndsWith("mode=34\ndocstartmacro=2,27,100\ndocendmacro=0\njobstartmacro=3,29,86,1\njobendmacro=1,10\n",
			Ini(printer).Replace("\r\n", "\n"));
	}

	[Fact]
	public void GetDriverFormatLeavesFieldsOfMissingKeys()
	{
		string printer = Printer("partial", "density=4\nmode=1\n");
		// Density and Mode come from the file, while PaperWidth has no key and must keep its 7.
		UpdDriverFormat df = new UpdDriverFormat { Density = 9, PaperWidth = 7, Mode = 9 };
		Assert.True(PrinterApi.GetDriverFormat(printer, ref df));
		Assert.Equal(new UpdDriverFormat { Density = 4, PaperWidth = 7, Mode = 1 }, df);
	}

	[Fact]
	public void SetMacroDataIsReadBackByGetMacroData()
	{
		string printer = Printer("macros", FullIni);
		Assert.True(PrinterApi.SetMacroData(printer, define.UPD_MACRO_BACKFEED, 3, new[] { 27, 100, 5 }));
		// A count of 0 with an empty array stores an empty macro, which is then read back as num
		// 0.
		Assert.True(PrinterApi.SetMacroData(printer, define.UPD_MACRO_FULLCUT, 0, new int[0]));

		int num = 0;
		int[] data = new int[16];
		Assert.True(PrinterApi.GetMacroData(printer, define.UPD_MACRO_BACKFEED, ref num, ref data));
		Assert.Equal(3, num);
		Assert.Equal(new[] { 27, 100, 5 }, new[] { data[0], data[1], data[2] });
		Assert.True(PrinterApi.GetMacroData(printer, define.UPD_MACRO_FULLCUT, ref num, ref data));
		Assert.Equal(0, num);
		Assert.Contains("docstartmacro=2,27,100", Ini(printer));
	}

	[Fact]
	public void OtherMacroFuncsAreRefusedAndLeaveTheFile()
	{
		string printer = Printer("badmacro", FullIni);
		// num starts at 5 so the test can see that a refused GetMacroData leaves it alone; the
		// file must also match FullIni byte for byte.
		int num = 5;
		int[] data = new int[16];
		Assert.False(PrinterApi.SetMacroData(printer, define.UPD_MACRO_DETECTION, 1, new[] { 1 }));
		Assert.False(PrinterApi.GetMacroData(printer, define.UPD_MACRO_DETECTION, ref num, ref data));
		Assert.Equal(5, num);
		Assert.Equal(FullIni, Ini(printer));
	}

	[Fact]
	public void WriteRawDataAppendsTheBytesToThePrinter()
	{
		string printer = Printer("raw");
		Assert.True(PrinterApi.WriteRawData(printer, new byte[] { 0x1B, 0x40, 0x41 }, 3));
		// The second write must append: the output file then holds all four bytes in order.
		Assert.True(PrinterApi.WriteRawData(printer, new byte[] { 0x0A }, 1));
		Assert.Equal(new byte[] { 0x1B, 0x40, 0x41, 0x0A }, File.ReadAllBytes(Dir + "raw/output"));
		Assert.False(PrinterApi.WriteRawData("no such printer", new byte[] { 0x0A }, 1));
	}

	/// <summary>
	/// Each row writes a status file with two hexadecimal numbers and states the code
	/// GetPrinterStatus must report for it.
	/// </summary>
	[Theory]
	[InlineData("0x10 0x400", define.UPD_STATUS_OFFLINE)]
	[InlineData("0x00400010 0", define.UPD_STATUS_DOOR_OPEN)]
	[InlineData("0x10 0", define.UPD_STATUS_PAPER_END)]
	[InlineData("0x48 0", define.UPD_STATUS_NEAR_END)]
	[InlineData("0x808 0", define.UPD_STATUS_PAPER_FULL)]
	[InlineData("0x00100008 0", define.UPD_STATUS_OTHER_ERR)]
	[InlineData("0x8 0", define.UPD_STATUS_PAPER_JAM)]
	[InlineData("0x400 0x800", define.UPD_STATUS_NORMAL)]
	public void GetPrinterStatusMapsTheSpoolerBitsInOrder(string spooler, int expected)
	{
		string printer = Printer("status", null, spooler);
		// Starting at 99 shows that the call really wrote status.
		int status = 99;
		Assert.True(PrinterApi.GetPrinterStatus(printer, ref status));
		Assert.Equal(expected, status);
	}

	[Fact]
	public void GetPrinterStatusOfAnUnknownPrinterIsFalse()
	{
		// On failure, the call must leave status untouched.
		int status = 99;
		Assert.False(PrinterApi.GetPrinterStatus("no such printer", ref status));
		Assert.Equal(99, status);
	}

	[Fact]
	public void EnableAndDisableLMWriteTheCommand()
	{
		using (StatusManager manager = new StatusManager())
		{
			Assert.True(PrinterApi.EnableLM());
			Assert.Equal(1, manager.Command); // PROC_READ_START
			Assert.True(PrinterApi.DisableLM());
			Assert.Equal(2, manager.Command); // PROC_READ_STOP
		}
		// Once the using block has disposed the map there is nothing to open, so EnableLM returns
		// false.
		Assert.False(PrinterApi.EnableLM());
	}
}
