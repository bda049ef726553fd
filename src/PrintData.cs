/*
 * Queries and drives Windows printers through the spooler calls wrapped by DllWrapper, plus
 * System.Printing for cancelling jobs. GetPrinterInfo is the base for CheckPrinterOnline and
 * GetPortName. SendFileToPrinter and SendStringToPrinter both turn their input into a byte array
 * and pass it to SendBytesToPrinter. ResetLM runs SetStatus, CancelPrintJob and SendAutoResponse
 * in that order. GetDriverFolder writes the shared static fields global.InstallDir and
 * global.INIFILE_NAME, which other code reads afterwards.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Printing;
using Microsoft.Win32;

namespace UpdSdk
{
    #region 共有メモリ
    /// <summary>
    /// Backed by uint so each member converts to an unsigned mask without a sign change; AllAccess
    /// (0x1F) includes both the Write (0x02) and Read (0x04) bits.
    /// </summary>
    public enum SharedMemoryAccessMode : uint
    {
        Write = 0x0002,
        Read = 0x0004,
        AllAccess = 0x1F
    }
    #endregion
    //--------------------------------------------------------
    class PrintData
    {
        #region ステータス取得・送信関連
        /// <summary>
        /// Opens the printer with use access and calls GetPrinter twice at level 2: first with no
        /// buffer only to learn the size, then into a buffer of that size. A failed open throws
        /// before the try, so ClosePrinter never receives an unopened handle; later failures throw
        /// inside the try, and the finally block still closes the handle and frees the buffer.
        /// </summary>
        public static DllWrapper.PRINTER_INFO_2 GetPrinterInfo(string printerName)
        {
            IntPtr hPrinter;
            DllWrapper.PRINTER_DEFAULTS prndef = new DllWrapper.PRINTER_DEFAULTS();
            prndef.pDatatype = IntPtr.Zero;
            prndef.pDevMode = IntPtr.Zero;
            prndef.DesiredAccess = int_define.PRINTER_ACCESS_USE;
            if (!DllWrapper.OpenPrinter(printerName, out hPrinter, ref prndef))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());

            // Starts at zero so the finally block can run FreeHGlobal even when the size query
            // throws before any allocation.
            IntPtr pStructPrinter = IntPtr.Zero;
            try
            {
                int bytesNeeded;
                // This sizing call's return value is ignored on purpose, since only the required
                // size it reports is used.
                DllWrapper.GetPrinter(hPrinter, DllWrapper.PRINTER_INFO_LEVEL_2, IntPtr.Zero, 0, out bytesNeeded);
                if (bytesNeeded <= 0)
                    throw new Exception("失敗しました。");

                pStructPrinter = Marshal.AllocHGlobal(bytesNeeded);
                int bytesUsed;
                if (!DllWrapper.GetPrinter(hPrinter, DllWrapper.PRINTER_INFO_LEVEL_2, pStructPrinter, bytesNeeded, out bytesUsed))
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());

                DllWrapper.PRINTER_INFO_2 printerInfo = (DllWrapper.PRINTER_INFO_2)Marshal.PtrToStructure(pStructPrinter, typeof(DllWrapper.PRINTER_INFO_2));

                return printerInfo;
            }
            finally
            {
                DllWrapper.ClosePrinter(hPrinter);
                Marshal.FreeHGlobal(pStructPrinter);
            }
        }

        /// <summary>
        /// Any exception from GetPrinterInfo, such as an unknown printer name, gives false, the
        /// same result as an offline printer. A printer with the offline bit set in Attributes also
        /// gives false.
        /// </summary>
        public static bool CheckPrinterOnline(string printer)
        {
            try
            {
                uint attr = GetPrinterInfo(printer).Attributes;

                // The printer counts as online only when the offline attribute is clear.
                if ((attr & int_define.PRINTER_ATTRIBUTE_WORK_OFFLINE) == 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the port name from the level-2 info, or null when looking up the printer fails.
        /// </summary>
        public static string GetPortName(string printer)
        {
            string port = null;
            try
            {
                port = GetPrinterInfo(printer).pPortName;
            }
            catch (Exception)
            {
                return null;
            }
            return port;
        }

        public static bool GetStatus_Driver(string printer, ref uint status, ref uint type)
        {
            return true;
        }

        public static bool GetStatus_SK1(string name, ref uint status, ref uint type)
        {
            return true;
        }
        public static bool GetStatus_AL58(string name, ref uint status, ref uint type)
        {
            return true;
        }

        public static bool GetStatus_uTP(string name, ref uint status, ref uint type)
        {
            return true;
        }

        /// <summary>
        /// 設定されている”送り先ポート”へステータスを送ります
        /// </summary>
        /// <param name="port"></param>
        /// <param name="status"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int SetStatus(string port, uint status, uint type)
        {
            // Packs status into dwSeverity and type into dwStatus of a level-3 port record with no
            // status text. It then calls SetPort with a null server name, meaning the local
            // machine. Returns 0 on success, otherwise the Win32 error code read after the failed
            // call.
            bool ret;
            int err = 0;
            IntPtr pb = IntPtr.Zero;

            DllWrapper.PORT_INFO_3 pi3 = default(DllWrapper.PORT_INFO_3);
            pi3.dwSeverity = status;
            pi3.dwStatus = type;
            pi3.pszStatus = null;

            pb = Marshal.AllocHGlobal(Marshal.SizeOf(pi3));
            // The false argument is correct here because the block was just allocated and holds no
            // earlier structure whose contents would need releasing.
            Marshal.StructureToPtr(pi3, pb, false);

            ret = DllWrapper.SetPort(null, port, 3, pb);
            if (!ret)
            {
                err = Marshal.GetLastWin32Error();
            }
            Marshal.FreeHGlobal(pb);

            return err;

        }

        /// <summary>
        /// Calls EnumJobs at level 1, starting at the first queue position and asking for up to 127
        /// jobs. The first call only measures the buffer; the second fills it. Only the returned
        /// job count leaves the method: a queue holding 3 jobs gives 3, and a queue longer than 127
        /// gives at most 127.
        /// </summary>
        public static int GetPrinterJobs(string printer)
        {
            IntPtr PrinterHandle;
            int FIRST_JOB_ID = 0;
            int NUM_JOBS = 127;
            int cbNeeded;
            int cJobsReturned;

            DllWrapper.PRINTER_DEFAULTS pD;
            pD.pDatatype = IntPtr.Zero;
            pD.pDevMode = IntPtr.Zero;
            pD.DesiredAccess = int_define.PRINTER_ACCESS_USE;


            DllWrapper.OpenPrinter(printer, out PrinterHandle, ref pD);

            DllWrapper.EnumJobs(PrinterHandle, FIRST_JOB_ID, NUM_JOBS, 1, IntPtr.Zero,
                0, out cbNeeded, out cJobsReturned);

            IntPtr pJobInfo = Marshal.AllocHGlobal(cbNeeded);

            DllWrapper.EnumJobs(PrinterHandle, FIRST_JOB_ID, NUM_JOBS, 1, pJobInfo,
                cbNeeded, out cbNeeded, out cJobsReturned);

            Marshal.FreeHGlobal(pJobInfo);
            DllWrapper.ClosePrinter(PrinterHandle);

            return cJobsReturned;
        }

        /// <summary>
        /// RAWデータ印刷
        /// </summary>
        /// <param name="szPrinterName"></param>
        /// <param name="pBytes"></param>
        /// <param name="dwCount"></param>
        /// <returns></returns>
        // OpenPrinter,StartPagePrinter,WritePrinter,EndPagePrinter,ClosePrinterを
        // 使用してプリンタへRAWデータ印刷
        public static bool SendBytesToPrinter(string szPrinterName, byte[] pBytes, int dwCount)
        {
            Int32 pdwWritten = 0;
            IntPtr hPrinter = new IntPtr(0);
            DllWrapper.DOCINFOA di = new DllWrapper.DOCINFOA();
            // Open, StartDoc and StartPage are nested, so each End or Close call runs only when
            // its matching start succeeded. The method returns true only when WritePrinter itself
            // reports success.
            bool bSuccess = false; // Assume failure unless you specifically succeed.

            DllWrapper.PRINTER_DEFAULTS prndef = new DllWrapper.PRINTER_DEFAULTS();
            prndef.pDatatype = IntPtr.Zero;
            prndef.pDevMode = IntPtr.Zero;
            prndef.DesiredAccess = int_define.PRINTER_ACCESS_USE;

            di.pDocName = "VELNERIX RAW Document";
            // With the RAW data type, the spooler passes the bytes to the port without rendering
            // them, so they must already be in the printer's own command language.
            di.pDataType = "RAW";

            // Open the printer.
            if (DllWrapper.OpenPrinter(szPrinterName.Normalize(), out hPrinter, ref prndef))
            {
                // Start a document.
                if (DllWrapper.StartDocPrinter(hPrinter, 1, di))
                {
                    // Start a page.
                    if (DllWrapper.StartPagePrinter(hPrinter))
                    {
                        // Write your bytes.
                        bSuccess = DllWrapper.WritePrinter(hPrinter, pBytes, dwCount, out pdwWritten);
                        DllWrapper.EndPagePrinter(hPrinter);
                    }
                    DllWrapper.EndDocPrinter(hPrinter);
                }

                DllWrapper.ClosePrinter(hPrinter);
            }

            // If you did not succeed, GetLastError may give more information
            // about why not.
            if (bSuccess == false)
            {
                Marshal.GetLastWin32Error();
            }
            return bSuccess;

        }

        /// <summary>
        /// RAWデータ印刷
        /// </summary>
        /// <param name="szPrinterName"></param>
        /// <param name="szFileName"></param>
        /// <returns></returns>
        public static bool SendFileToPrinter(string szPrinterName, string szFileName)
        {
            // Open the file.
            using (FileStream fs = new FileStream(szFileName, FileMode.Open, FileAccess.Read))
            {
                // Create a BinaryReader on the file.
                BinaryReader br = new BinaryReader(fs);
                Byte[] bytes;
                // Convert.ToInt32 throws OverflowException for a file larger than int.MaxValue
                // bytes. The whole file is read into memory, and bytes.Length, the count actually
                // read, is what gets sent.
                int nLength = Convert.ToInt32(fs.Length);
                // Read contents of the file into the array.
                bytes = br.ReadBytes(nLength);
                // Send the bytes to the printer.
                return SendBytesToPrinter(szPrinterName, bytes, bytes.Length);
            }
        }

        /// <summary>
        /// プリンタへRAWデータ印刷
        /// </summary>
        /// <param name="szPrinterName"></param>
        /// <param name="szString"></param>
        /// <returns></returns>
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            // The string is sent as UTF-16, two bytes per character, so "AB" becomes 4 bytes.
            byte[] bytAry = System.Text.UnicodeEncoding.Unicode.GetBytes(szString);

            // Send the converted string to the printer.
            return SendBytesToPrinter(szPrinterName, bytAry, bytAry.Length);
        }

        /// <summary>
        /// i_size gives the capacity of the unmanaged buffer. DllWrapper.ReadRawData is expected to
        /// reduce dataSize to the number of bytes it returns. Bytes are copied to i_dat from index
        /// 0 only when the call succeeds with a nonzero size, so i_dat must hold at least that many
        /// bytes or Marshal.Copy throws.
        /// </summary>
        public static bool ReadRawData(string prn_name, ref byte[] i_dat, ref int i_size)
        {
            int dataSize, i;
            bool ret = false;

            //更新バッファリード
            dataSize = i_size;
            IntPtr pUBufData = Marshal.AllocHGlobal(dataSize);
            for (i = 0; i < 1; i++)
            {
                ret = DllWrapper.ReadRawData(prn_name, pUBufData, ref dataSize);
                if (ret && (dataSize != 0))
                {
                    System.Runtime.InteropServices.Marshal.Copy(pUBufData, i_dat, 0, dataSize);
                    break;
                }
            }
            Marshal.FreeHGlobal(pUBufData);

            return ret;
        }


        /// <summary>
        /// Clears the port status to severity 0 and code 0 before cancelling the queued jobs, then
        /// calls SendAutoResponse last.
        /// </summary>
        public static void ResetLM(string printer, string port, string type)
        {

            SetStatus(port, 0, 0);

            CancelPrintJob(printer);

            SendAutoResponse(printer, type);
        }

        public static void SendAutoResponse(string printer, string type)
        {
        }
        /// <summary>
        /// Cancels every job currently in the named local queue. It has no catch block, so errors
        /// such as an unknown queue name reach the caller, unlike CheckPrinterOnline, which catches
        /// them.
        /// </summary>
        public static void CancelPrintJob(string printer)
        {

            //Get the print server where your queue lives. 
            using (LocalPrintServer localPrintServer = new LocalPrintServer())
            //Get the print queue you want to cancel the job on. 
            using (PrintQueue localPrintQueue = localPrintServer.GetPrintQueue(printer))
            {
                //Get the print jobs on the queue 
                PrintJobInfoCollection localPrintJobCollection = localPrintQueue.GetPrintJobInfoCollection();

                //Iterate the job collecton
                foreach (PrintSystemJobInfo j in localPrintJobCollection)
                {

                    //Cancel the job
                    j.Cancel();
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns false and leaves both globals unchanged when printer is null. Otherwise the
        /// install folder comes from the HKLM registry key, or from a fixed folder when the key is
        /// missing. If the key exists but has no value, InstallDir becomes null, which string
        /// concatenation treats as empty, so the INI path starts with the printer name. The path is
        /// joined without adding a separator, so InstallDir must end with a backslash.
        /// </summary>
        public static bool GetDriverFolder(string printer)
        {
            bool status = false;
            if (printer != null)
            {
                RegistryKey regKey = Registry.LocalMachine;
                regKey = regKey.OpenSubKey(int_define.REG_LOCATE);
                if (regKey != null)
                {
                    global.InstallDir = (string)regKey.GetValue(int_define.INSTALL_DIR_KEY);
                    regKey.Close();
                }
                else
                {
                    global.InstallDir = @"C:\VelnerixDriver\";
                }
                // Example: printer "P1" with the fallback dir gives
                // C:\VelnerixDriver\P1\current_setting.ini.
                global.INIFILE_NAME = global.InstallDir + printer + @"\" + int_define.INIFILE_BASE;
                status = true;
            }
            return status;
        }
    }
}
