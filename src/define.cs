/*
 * Public constants that callers pass to and get back from PrinterApi: status codes from
 * GetPrinterStatus, enable flags, paper width and density codes, and macro function ids.
 */
namespace UpdSdk
{
	public class define
	{
		//プリンターステータス
		public const int UPD_STATUS_OFFLINE = -1;
		/// <summary>
		/// GetPrinterStatus returns NORMAL when no tested status bit is set; OFFLINE (-1) comes
		/// from the printer's attributes instead of its status bits.
		/// </summary>
		public const int UPD_STATUS_NORMAL = 0;
		public const int UPD_STATUS_DOOR_OPEN = 1;
		public const int UPD_STATUS_PAPER_END = 2;
		public const int UPD_STATUS_NEAR_END = 3;
		public const int UPD_STATUS_PAPER_FULL = 4;
		public const int UPD_STATUS_OTHER_ERR = 5;
		public const int UPD_STATUS_PAPER_JAM = 6;

		public const int UPD_DISABLE = 0;
		public const int UPD_ENABLE = 1;

		public const int UPD_PAPER_58 = 0;
		public const int UPD_PAPER_60 = 1;
		public const int UPD_PAPER_80 = 2;
		public const int UPD_PAPER_83 = 3;
        public const int UPD_PAPER_112 = 4;

		//印字濃度
		public const int UPD_DENSITY_60 =  0;
		public const int UPD_DENSITY_80 =  1;
		public const int UPD_DENSITY_100 = 2;
		public const int UPD_DENSITY_120 = 3;
		public const int UPD_DENSITY_140 = 4;
		public const int UPD_DENSITY_160 = 5;

		public const int MACRO_MAX = 12;
		//マクロ命令をドライバに保存する機能
		public const int UPD_MACRO_FEED =			0;//紙送り関連のマクロ保存
		public const int UPD_MACRO_BACKFEED =		1;
		public const int UPD_MACRO_FULLCUT =		2;//カット関連
		public const int UPD_MACRO_PARTIALCUT =		3;
		/// <summary>
		/// GetMacroData and SetMacroData accept only ids 0 to 3 and return false for this and every
		/// later id.
		/// </summary>
		public const int UPD_MACRO_DETECTION =		4;//紙検知
		public const int UPD_MACRO_REDETECTION =	5;
		public const int UPD_MACRO_LEDBEZEL =		6;//ドアLEDベゼル点灯
		public const int UPD_MACRO_LOGOPRINT =		7;//機能実行マクロ
		public const int UPD_MACRO_AMASSING_START = 8;
		public const int UPD_MACRO_AMASSING_END =	9;
		public const int UPD_MACRO_ANOTHER_CMD =	10;
	}
}
