/*
 * Gives callers static entry points to a printer driver: sending raw bytes, reading a printer's
 * spooler status, writing a command into a named shared memory block, and reading or rewriting a
 * per-driver INI file. That file holds format settings and four macro value lists. The INI path is
 * read from global.INIFILE_NAME after PrintData.GetDriverFolder has been called for the printer.
 * Reads fill caller variables directly. Writes go through the class's static fields: GetAllData
 * loads them from the file and SetAllData writes them all back, so every setter reads the whole
 * file, changes one part and rewrites all of it.
 */
using System;
using System.Text;
using System.IO;

namespace UpdSdk
{
	public class PrinterApi
	{
		/// <summary>
		/// Cache of the format fields between GetAllData and SetAllData; it is shared by every
		/// call, so it holds whatever the last read left.
		/// </summary>
		private static UpdDriverFormat upd_api_df;

		/// <summary>
		/// Count and 16-slot buffer for the FULLCUT macro line (ini_cmd[16]); only the first count
		/// entries are written back.
		/// </summary>
		private static int	upd_api_js_num;
		private static int[] upd_api_js_data = new int[16];
		
		/// <summary>
		/// Count and buffer for the PARTIALCUT macro line (ini_cmd[17]).
		/// </summary>
		private static int	upd_api_je_num;
		private static int[] upd_api_je_data = new int[16];

		/// <summary>
		/// Count and buffer for the FEED macro line (ini_cmd[14]).
		/// </summary>
		private static int	upd_api_ds_num;
		private static int[] upd_api_ds_data = new int[16];

		/// <summary>
		/// Count and buffer for the BACKFEED macro line (ini_cmd[15]).
		/// </summary>
		private static int	upd_api_de_num;
		private static int[] upd_api_de_data = new int[16];
		

		#region public メソッド
		/// <summary>
		/// Returns int_define.SDK_VERSION, which is 203.
		/// </summary>
		public static int GetApiVersion()
		{
			return int_define.SDK_VERSION;
		}

		/// <summary>
		/// Passes the buffer and byte count straight to PrintData.SendBytesToPrinter and returns
		/// its result.
		/// </summary>
		public static bool WriteRawData(string printer, byte[] pBytes, int dwCount)
		{
			// RAWデータを送信 
			return PrintData.SendBytesToPrinter(printer, pBytes, dwCount);
        }

        /// <summary>
        /// Maps the spooler's level-2 printer info to one define.UPD_STATUS_ code. Returns false,
        /// leaving status untouched, if the printer cannot be opened or the second GetPrinter call
        /// fails. The offline attribute outranks every status bit; among the status bits, the first
        /// match in the order below wins.
        /// </summary>
        public static bool GetPrinterStatus(string printer, ref int status)
        {
            IntPtr hPrinter;
            DllWrapper.PRINTER_DEFAULTS defaults;

            defaults.pDatatype = IntPtr.Zero;
            defaults.pDevMode = IntPtr.Zero;
            // Use access is enough to read printer info; the null data type and devmode leave the
            // spooler's defaults in place.
            defaults.DesiredAccess = int_define.PRINTER_ACCESS_USE;

            // プリンターの印刷パラメータ(デフォルト)を取得
            if (!DllWrapper.OpenPrinter(printer, out hPrinter, ref defaults))
            {
                return false;
            }

            uint result;
            int pcbNeeded;
             IntPtr PtrAsStructure = IntPtr.Zero;

            try
            {
                // This first call passes no buffer and serves only to learn, in pcbNeeded, how
                // many bytes PRINTER_INFO_2 and its strings need; its return value is ignored
                // because it fails for lack of space.
                DllWrapper.GetPrinter(hPrinter, DllWrapper.PRINTER_INFO_LEVEL_2, IntPtr.Zero, 0, out pcbNeeded);
                if (pcbNeeded <= 0){
                    // The throw still runs the finally block, so the handle is closed before the
                    // exception reaches the caller.
                    throw new Exception("失敗しました。");
                }

                // Unmanaged buffer of exactly the reported size, freed in finally; PtrToStructure
                // below copies the fixed part out of it.
                PtrAsStructure = System.Runtime.InteropServices.Marshal.AllocHGlobal(pcbNeeded);
                int pcbNeeded2;
                if(!DllWrapper.GetPrinter(hPrinter,
                                           DllWrapper.PRINTER_INFO_LEVEL_2,
                                           PtrAsStructure,
                                           pcbNeeded,
                                           out pcbNeeded2))
                {
                    return false;
                }

                DllWrapper.PRINTER_INFO_2 pi2 = (DllWrapper.PRINTER_INFO_2)System.Runtime.InteropServices.Marshal.PtrToStructure(PtrAsStructure, typeof(DllWrapper.PRINTER_INFO_2));

                // Offline is tested on Attributes, not Status, and comes first: a printer marked
                // work-offline reports UPD_STATUS_OFFLINE even when a door-open bit is set.
                if ((pi2.Attributes & int_define.PRINTER_ATTRIBUTE_WORK_OFFLINE) != 0)
                {
                    status = define.UPD_STATUS_OFFLINE;
                }
                else
                {
                    result = pi2.Status;
                    // Example: Status 0x18 has PAPER_OUT (0x10) and PAPER_JAM (0x08) set;
                    // PAPER_OUT is tested first, so the result is UPD_STATUS_PAPER_END.
                    if ((result & int_define.PRINTER_STATUS_DOOR_OPEN) != 0)
                    {
                        status = define.UPD_STATUS_DOOR_OPEN;
                    }
                    else if ((result & int_define.PRINTER_STATUS_PAPER_OUT) != 0)
                    {
                        status = define.UPD_STATUS_PAPER_END;
                    }
                    else if ((result & int_define.PRINTER_STATUS_PAPER_PROBLEM) != 0)
                    {
                        status = define.UPD_STATUS_NEAR_END;
                    }
                    else if ((result & int_define.PRINTER_STATUS_OUTPUT_BIN_FULL) != 0)
                    {
                        status = define.UPD_STATUS_PAPER_FULL;
                    }
                    else if ((result & int_define.PRINTER_STATUS_USER_INTERVENTION) != 0)
                    {
                        status = define.UPD_STATUS_OTHER_ERR;
                    }
                    else if ((result & int_define.PRINTER_STATUS_PAPER_JAM) != 0)
                    {
                        status = define.UPD_STATUS_PAPER_JAM;
                    }
                    else
                    {
                        // Bits not tested above, such as BUSY or PRINTING, also end here as
                        // NORMAL.
                        status = define.UPD_STATUS_NORMAL;
                    }
                }
                return true;
            }
            finally
            {
                // Runs on every exit after a successful open, including the early false return and
                // the thrown exception; PtrAsStructure is still IntPtr.Zero if allocation was
                // never reached.
                DllWrapper.ClosePrinter(hPrinter);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(PtrAsStructure);
            }
		}

        
        /// <summary>
        /// Writes the ENABLE command into the COMMAND slot of the shared memory block named
        /// int_define.SHARED_MEMORY_NAME. Returns true only when the block opened and both the
        /// write and Close completed; any exception from opening or writing is swallowed and yields
        /// false.
        /// </summary>
        public static bool EnableLM()
		{
            SharedMemory sm = null;
			bool result = false;
			try
			{
				// If Open throws, sm stays null and the second block does nothing.
				sm = SharedMemory.Open(int_define.SHARED_MEMORY_NAME, SharedMemoryAccessMode.Write);
			}
			catch
			{
				/* デバイスドライバ */
			}
			try
			{
				if (sm != null)
				{
					sm.WriteInt32((int)SharedMemory.Offset.COMMAND, (int)SharedMemory.LMCommand.ENABLE);
					sm.Close();
					result = true;
				}
			}
			catch
			{
				/* 何もしない */
			}
			return result;
		}

		/// <summary>
		/// Same steps as EnableLM but writes the DISABLE command; false means the block could not
		/// be opened or the write failed.
		/// </summary>
		public static bool DisableLM() {
            SharedMemory sm = null;
			bool result = false;
			try
			{
				sm = SharedMemory.Open(int_define.SHARED_MEMORY_NAME, SharedMemoryAccessMode.Write);
			}
			catch
			{
				/* デバイスドライバ */
			}
			try
			{
				if (sm != null)
				{
					sm.WriteInt32((int)SharedMemory.Offset.COMMAND, (int)SharedMemory.LMCommand.DISABLE);
					sm.Close();
					result = true;
				}
			}
			catch
			{
				/* 何もしない */
			}
			return result;
		}

		/// <summary>
		/// Fills df from the INI file line by line. Only fields whose key line is present change,
		/// so the caller's other values survive. Returns true; a missing file or a non-integer
		/// value surfaces as an exception from StreamReader or Int32.Parse.
		/// </summary>
		public static bool GetDriverFormat(string printer, ref UpdDriverFormat df)
		{
			// Called before global.INIFILE_NAME is read; its return value is not used.
			PrintData.GetDriverFolder(printer);
			string buf, data;
			string ini_file = global.INIFILE_NAME;
			int  i, slen;

            //ドライバ固有の情報が書き込んであるINIファイルを開く
			using (System.IO.StreamReader sr = new System.IO.StreamReader(ini_file, System.Text.Encoding.Default))
            	{
				while (sr.EndOfStream == false)
				{
					buf = sr.ReadLine();
					// Scans ini_cmd up to its null entry and stops at the first key that starts
					// the line. A line matching no key leaves i at the null entry's index, and
					// keys 14 to 17 (macro lines) match no branch here. If one key is a prefix of
					// a later one, the earlier index wins.
					for (i = 0; global.ini_cmd[i] != null; i++)
					{
						// コマンド文字列を探す
						int match = buf.IndexOf(global.ini_cmd[i]);
						if (match == 0)
						{
							break;
						}
					}
					// Index i picks the field and the value is the rest of the line after the key;
					// example: ini_cmd[4] followed by 3 sets Density to 3. Indexes 0 to 13 follow
					// the same order SetAllData writes.
					if (i == 0)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.Initialize = Int32.Parse(data);
					}
					else if (i == 1)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.PaperSetting = Int32.Parse(data);
					}
					else if (i == 2)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.PaperWidth = Int32.Parse(data);
					}
					else if (i == 3)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.ReversePrint = Int32.Parse(data);
					}
					else if (i == 4)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.Density = Int32.Parse(data);
					}
					else if (i == 5)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.Compress = Int32.Parse(data);
					}
					else if (i == 6)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.WaterMark = Int32.Parse(data);
					}
					else if (i == 7)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.E_journal = Int32.Parse(data);
					}
					else if (i == 8)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.Autores = Int32.Parse(data);
					}
					else if (i == 9)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.First = Int32.Parse(data);
					}
					else if (i == 10)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.Remote = Int32.Parse(data);
					}
					else if (i == 11)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.Mail = Int32.Parse(data);
					}
					else if (i == 12)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.Timeout = Int32.Parse(data);
					}
					else if (i == 13)
					{
						slen = global.ini_cmd[i].Length;
						data = buf.Substring(slen);
						df.Mode = Int32.Parse(data);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Reads one macro line. FEED, BACKFEED, FULLCUT or PARTIALCUT selects key index 14 to 17;
		/// any other func returns false without opening the file. If the key line is absent, num
		/// and data stay untouched and true is still returned; if it appears twice, the later line
		/// wins.
		/// </summary>
		public static bool GetMacroData(string printer, int func, ref int num, ref int[] data)
		{
			PrintData.GetDriverFolder(printer);
			string buf, str;
			string ini_file = global.INIFILE_NAME;
			char set;
			int i, j, start, slen, cmd_num;
			if (func == define.UPD_MACRO_FEED)
			{
				cmd_num = 14;
			}
			else if (func == define.UPD_MACRO_BACKFEED)
			{
				cmd_num = 15;
			}
			else if (func == define.UPD_MACRO_FULLCUT)
			{
				cmd_num = 16;
			}
			else if (func == define.UPD_MACRO_PARTIALCUT)
			{
				cmd_num = 17;
			}
			else
			{
				return false;
			}
			//ドライバ固有の情報が書き込んであるINIファイルを開く
			using (System.IO.StreamReader sr = new System.IO.StreamReader(ini_file, System.Text.Encoding.Default))
            	{
				while (sr.EndOfStream == false)
				{
					buf = sr.ReadLine();
					for (i = 0; global.ini_cmd[i] != null; i++)
					{
						// コマンド文字列を探す
						int match = buf.IndexOf(global.ini_cmd[i]);
						if (match == 0)
						{
							break;
						}
					}
					if (i == cmd_num)
					{
						start = global.ini_cmd[i].Length;
						slen = start;
						// The count ends at the first non-digit; start then skips exactly one
						// character, normally the comma.
						for (; slen < buf.Length; slen++)
						{
							set = buf[slen];
							if (!char.IsDigit(set)) { break; }
						}
						str = buf.Substring(start, slen - start);
						num = Int32.Parse(str);
						start = slen + 1;	// 読み飛ばす
						// Example: after the key, 3,10,20,30 gives num 3 and data[0..2] = 10, 20,
						// 30. data must have at least num slots.
						for (j = 0; j < num; j++)
						{
							slen = start;
							for (; slen < buf.Length; slen++)
							{
								set = buf[slen];
								if (!char.IsDigit(set))
								{
									break;
								}
							}
							// An empty digit run, such as two commas in a row, makes Int32.Parse
							// throw FormatException.
							str = buf.Substring(start, slen - start);
							data[j] = Int32.Parse(str);
							start = slen + 1;	// ",の分飛ばす
						}
					}
				}
			}
			return true;
		}


		/// <summary>
		/// Reloads the static cache from the file: the format fields plus the four macro buffers.
		/// The readers' results are ignored and it returns true; lines missing from the file leave
		/// earlier cached values in place.
		/// </summary>
		private static bool GetAllData(string printer)
		{
			GetDriverFormat(printer, ref upd_api_df);
			GetMacroData(printer, define.UPD_MACRO_FEED, ref upd_api_ds_num, ref upd_api_ds_data);
			GetMacroData(printer, define.UPD_MACRO_BACKFEED, ref upd_api_de_num, ref upd_api_de_data);
			GetMacroData(printer, define.UPD_MACRO_FULLCUT, ref upd_api_js_num, ref upd_api_js_data);
			GetMacroData(printer, define.UPD_MACRO_PARTIALCUT, ref upd_api_je_num, ref upd_api_je_data);
			return true;
		}

		private static bool SetAllData(string printer)
		{
			PrintData.GetDriverFolder(printer);
			string ini_file = global.INIFILE_NAME;
			int i;

			//ドライバ固有の情報が書き込んであるINIファイルを開く
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(ini_file, false, System.Text.Encoding.Default))
			{
				sw.WriteLine(global.ini_cmd[0] + upd_api_df.Initialize.ToString());
				sw.WriteLine(global.ini_cmd[1] + upd_api_df.PaperSetting.ToString());
				sw.WriteLine(global.ini_cmd[2] + upd_api_df.PaperWidth.ToString());
				sw.WriteLine(global.ini_cmd[3] + upd_api_df.ReversePrint.ToString());
				sw.WriteLine(global.ini_cmd[4] + upd_api_df.Density.ToString());
				sw.WriteLine(global.ini_cmd[5] + upd_api_df.Compress.ToString());
				sw.WriteLine(global.ini_cmd[6] + upd_api_df.WaterMark.ToString());
				sw.WriteLine(global.ini_cmd[7] + upd_api_df.E_journal.ToString());
				sw.WriteLine(global.ini_cmd[8] + upd_api_df.Autores.ToString());
				sw.WriteLine(global.ini_cmd[9] + upd_api_df.First.ToString());
				sw.WriteLine(global.ini_cmd[10] + upd_api_df.Remote.ToString());
				sw.WriteLine(global.ini_cmd[11] + upd_api_df.Mail.ToString());
				sw.WriteLine(global.ini_cmd[12] + upd_api_df.Timeout.ToString());
				sw.WriteLine(global.ini_cmd[13] + upd_api_df.Mode.ToString());

				// Uses the form GetMacroData parses: key, count, then a comma before each value.
				// Example: ds_num 2 with 5 and 7 writes the key followed by 2,5,7; a count of 0
				// writes the key and 0.
				sw.Write(global.ini_cmd[14] + upd_api_ds_num.ToString());
				for (i = 0; i < upd_api_ds_num; i++)
				{
					sw.Write("," + upd_api_ds_data[i].ToString());
				}
				sw.WriteLine("");
				sw.Write(global.ini_cmd[15] + upd_api_de_num.ToString());
				for (i = 0; i < upd_api_de_num; i++)
				{
					sw.Write("," + upd_api_de_data[i].ToString());
				}
				sw.WriteLine("");
				sw.Write(global.ini_cmd[16] + upd_api_js_num.ToString());
				for (i = 0; i < upd_api_js_num; i++)
				{
					sw.Write("," + upd_api_js_data[i].ToString());
				}
				sw.WriteLine("");
				sw.Write(global.ini_cmd[17] + upd_api_je_num.ToString());
				for (i = 0; i < upd_api_je_num; i++)
				{
					sw.Write("," + upd_api_je_data[i].ToString());
				}
				sw.WriteLine("");
			}
			return true;
		}

		/// <summary>
		/// Read-modify-write: GetAllData runs first so the macro lines are in the cache when
		/// SetAllData rewrites the whole file; without it they would be written from stale or empty
		/// buffers. Only the 14 format fields are taken from df, which is not changed.
		/// </summary>
		public static bool SetDriverFormat(string printer, ref UpdDriverFormat df)
		{
			GetAllData(printer);
			upd_api_df.Initialize = df.Initialize;
			upd_api_df.PaperSetting = df.PaperSetting;
			upd_api_df.PaperWidth = df.PaperWidth;
			upd_api_df.ReversePrint = df.ReversePrint;
			upd_api_df.Density = df.Density;
			upd_api_df.Compress = df.Compress;
			upd_api_df.WaterMark = df.WaterMark;
			upd_api_df.E_journal = df.E_journal;
			upd_api_df.Autores = df.Autores;
			upd_api_df.First = df.First;
			upd_api_df.Remote = df.Remote;
			upd_api_df.Mail = df.Mail;
			upd_api_df.Timeout = df.Timeout;
			upd_api_df.Mode = df.Mode;
			SetAllData(printer);
			return true;
		}

		/// <summary>
		/// Loads everything, replaces one macro's count and first num values, then rewrites the
		/// file. num must not exceed 16 or data's length, or an IndexOutOfRangeException stops it
		/// before writing. An unsupported func returns false after the read and without writing.
		/// </summary>
		public static bool SetMacroData(string printer, int func, int num, int[] data)
		{
			int i;

			GetAllData(printer);
			if (func == define.UPD_MACRO_FEED)
			{
				upd_api_ds_num = num;
				for (i = 0; i < num; i++)
				{
					upd_api_ds_data[i] = data[i];
				}
			}
			else if (func == define.UPD_MACRO_BACKFEED)
			{
				upd_api_de_num = num;
				for (i = 0; i < num; i++)
				{
					upd_api_de_data[i] = data[i];
				}
			}
			else if (func == define.UPD_MACRO_FULLCUT)
			{
				upd_api_js_num = num;
				for (i = 0; i < num; i++)
				{
					upd_api_js_data[i] = data[i];
				}
			}
			else if (func == define.UPD_MACRO_PARTIALCUT)
			{
				upd_api_je_num = num;
				for (i = 0; i < num; i++)
				{
					upd_api_je_data[i] = data[i];
				}
			}
			else
			{
				return false;
			}
			SetAllData(printer);
			return true;
		}
		#endregion public メソッド
	}
}
