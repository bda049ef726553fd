/*
 * Builds a fresh temporary working folder with a printer subfolder, a settings file, the
 * environment variables and an INSTALL_DIR registry value pointing at it, then calls each
 * PrinterApi job once in turn and prints its result. All of that setup comes before the first
 * PrinterApi call.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using UpdSdk;

// Calls each job of PrinterApi as an application would. The hosts (spooler, status manager,
// the driver's registry value and settings file) are played by stubs/ in a working folder.
class Program
{
	static void Main(string[] args)
	{
		// The GUID in "N" format keeps each run's folder apart, and the trailing "/" lets later
		// paths be built by plain concatenation.
		string dir = Path.Combine(Path.GetTempPath(), "updsdk-example-" + Guid.NewGuid().ToString("N")) + "/";
		string printer = "Receipt";
		Directory.CreateDirectory(dir + printer);
		// MONO_REGISTRY_PATH is set before Registry.LocalMachine is touched, so the key below
		// lands inside the working folder.
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir + "registry");
		Environment.SetEnvironmentVariable("WINSPOOL_DIR", dir);
		using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"software\VelnerixElec\VelnerixUtilityPrinterDriver"))
		{
			key.SetValue("INSTALL_DIR", dir);
		}
		// Five settings keys. GetDriverFormat later reads density back from this file.
		File.WriteAllText(dir + printer + "/current_setting.ini", "initialize=1\npaper=2\nwidth=2\ndensity=2\nmode=0\n");
		Console.WriteLine("working folder: " + dir);

		Console.WriteLine("GetApiVersion: " + PrinterApi.GetApiVersion());
		int status = 0;
		Console.WriteLine("GetPrinterStatus: " + PrinterApi.GetPrinterStatus(printer, ref status) + ", status " + status);
		// Any command-line arguments, joined by spaces and ended with a newline, replace the
		// built-in receipt bytes.
		byte[] receipt = Encoding.ASCII.GetBytes(args.Length > 0 ? string.Join(" ", args) + "\n" : "\x1B@RECEIPT\nTOTAL 1.00\n\n");
		// File.ReadAllBytes throws if no output file was produced, so the byte count printed is
		// what reached the printer's folder.
		Console.WriteLine("WriteRawData: " + PrinterApi.WriteRawData(printer, receipt, receipt.Length)
			+ ", the printer holds " + File.ReadAllBytes(dir + printer + "/output").Length + " bytes");

		// The status manager must exist while EnableLM and DisableLM run; Command reads back what
		// each call wrote.
		using (StatusManager manager = new StatusManager())
		{
			Console.WriteLine("EnableLM: " + PrinterApi.EnableLM() + ", command " + manager.Command);
			Console.WriteLine("DisableLM: " + PrinterApi.DisableLM() + ", command " + manager.Command);
		}

		UpdDriverFormat df = new UpdDriverFormat();
		Console.WriteLine("GetDriverFormat: " + PrinterApi.GetDriverFormat(printer, ref df) + ", density " + df.Density);
		df.Density = define.UPD_DENSITY_140;
		Console.WriteLine("SetDriverFormat: " + PrinterApi.SetDriverFormat(printer, ref df) + ", density set to " + df.Density);
		// A fresh struct here means the density printed next comes from the file, not from the
		// value just assigned.
		df = new UpdDriverFormat();
		Console.WriteLine("GetDriverFormat: " + PrinterApi.GetDriverFormat(printer, ref df) + ", density " + df.Density);

		Console.WriteLine("SetMacroData: " + PrinterApi.SetMacroData(printer, define.UPD_MACRO_FULLCUT, 3, new[] { 29, 86, 1 }));
		int num = 0;
		// GetMacroData fills num and data, and the ArraySegment prints only the first num entries
		// of the 16.
		int[] data = new int[16];
		Console.WriteLine("GetMacroData: " + PrinterApi.GetMacroData(printer, define.UPD_MACRO_FULLCUT, ref num, ref data)
			+ ", " + num + " values: " + string.Join(",", new ArraySegment<int>(data, 0, num)));
	}
}
