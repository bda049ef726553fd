/*
 * P/Invoke declarations for winspool.drv's ANSI entry points and the structures they marshal, plus
 * ReadRawData, which wraps ReadPrinter by opening the printer, reading into a caller's buffer and
 * closing it again. Every import sets SetLastError, so Marshal.GetLastWin32Error gives the failure
 * reason right after a false return.
 */
using System;
using System.Runtime.InteropServices;

namespace UpdSdk
{
	/// <summary>
	/// winspool.drv (Windows print spooler) の呼び出し。ANSI 版のエントリポイントを使う。
	/// </summary>
	class DllWrapper
	{
		/// <summary>
		/// Level number passed to GetPrinter to ask for the PRINTER_INFO_2 layout.
		/// </summary>
		public const int PRINTER_INFO_LEVEL_2 = 2;

		/// <summary>
		/// A new instance leaves both pointers zero; ReadRawData fills in only DesiredAccess.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PRINTER_DEFAULTS
		{
			public IntPtr pDatatype;
			public IntPtr pDevMode;
			public int DesiredAccess;
		}

		/// <summary>
		/// Sequential layout means the field order and types must match the native structure
		/// exactly. The strings marshal as ANSI character pointers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct PRINTER_INFO_2
		{
			public string pServerName;
			public string pPrinterName;
			public string pShareName;
			public string pPortName;
			public string pDriverName;
			public string pComment;
			public string pLocation;
			public IntPtr pDevMode;
			public string pSepFile;
			public string pPrintProcessor;
			public string pDatatype;
			public string pParameters;
			public IntPtr pSecurityDescriptor;
			public uint Attributes;
			public uint Priority;
			public uint DefaultPriority;
			public uint StartTime;
			public uint UntilTime;
			public uint Status;
			public uint cJobs;
			public uint AveragePPM;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct PORT_INFO_3
		{
			public uint dwStatus;
			public string pszStatus;
			public uint dwSeverity;
		}

		/// <summary>
		/// Declared as a class, so StartDocPrinter receives it by reference without a ref keyword.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public class DOCINFOA
		{
			public string pDocName;
			public string pOutputFile;
			public string pDataType;
		}

		[DllImport("winspool.drv", EntryPoint = "OpenPrinterA", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool ClosePrinter(IntPtr hPrinter);

		/// <summary>
		/// GetPrinter takes a raw buffer and reports the size it needs in pcbNeeded, so a call with
		/// too small a buffer fails and tells how much to allocate.
		/// </summary>
		[DllImport("winspool.drv", EntryPoint = "GetPrinterA", SetLastError = true)]
		public static extern bool GetPrinter(IntPtr hPrinter, int dwLevel, IntPtr pPrinter, int cbBuf, out int pcbNeeded);

		[DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFOA di);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool StartPagePrinter(IntPtr hPrinter);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool EndPagePrinter(IntPtr hPrinter);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool EndDocPrinter(IntPtr hPrinter);

		[DllImport("winspool.drv", EntryPoint = "SetPortA", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool SetPort(string pName, string pPortName, int dwLevel, IntPtr pPortInfo);

		[DllImport("winspool.drv", EntryPoint = "EnumJobsA", SetLastError = true)]
		public static extern bool EnumJobs(IntPtr hPrinter, int FirstJob, int NoJobs, int Level, IntPtr pJob, int cbBuf, out int pcbNeeded, out int pcReturned);

		/// <summary>
		/// Private, so inside this class it is reached only through ReadRawData.
		/// </summary>
		[DllImport("winspool.drv", SetLastError = true)]
		private static extern bool ReadPrinter(IntPtr hPrinter, IntPtr pBuf, int cbBuf, out int pNoBytesRead);

		/// <summary>
		/// プリンタから size バイトまで buffer へ読み込み、size を読んだバイト数にする
		/// </summary>
		public static bool ReadRawData(string printer, IntPtr buffer, ref int size)
		{
			IntPtr hPrinter;
			PRINTER_DEFAULTS prndef = new PRINTER_DEFAULTS();
			prndef.DesiredAccess = int_define.PRINTER_ACCESS_USE;
			// If the printer cannot be opened, ReadRawData returns false and leaves size as the
			// caller passed it.
			if (!OpenPrinter(printer, out hPrinter, ref prndef))
			{
				return false;
			}
			// size is passed in as the buffer capacity and overwritten with the count read: with
			// size 64 and 10 bytes available, size becomes 10.
			bool ret = ReadPrinter(hPrinter, buffer, size, out size);
			// The handle is closed whether or not the read succeeded, and only then is the read's
			// result returned.
			ClosePrinter(hPrinter);
			return ret;
		}
	}
}
