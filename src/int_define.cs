/*
 * Internal constants: registry and INI names, Win32 printer attribute and status bit masks, shared
 * memory settings, and the version GetApiVersion reports.
 */
namespace UpdSdk
{
	class int_define
	{
		//INSTALL_DIRのキー
        public const string API_REG_LOCATE = "Software\\VelnerixElec\\VelnerixUtilityPrinterDriver";
        public const string INSTALL_DIR = "INSTALL_DIR";
		/// <summary>
		/// File name only; the path PrinterApi actually opens comes from global.INIFILE_NAME.
		/// </summary>
		public const string INIFILE_BASE = "current_setting.ini";

        //ステータス
        public const int PRINTER_ATTRIBUTE_WORK_OFFLINE = 0x00000400;   // プリンター動作オフライン
        public const int PRINTER_ATTRIBUTE_ENABLE_BIDI = 0x00000800; // プリンターは双 方向通信をサポート
        public const int PRINTER_ATTRIBUTE_RAW_ONLY = 0x00001000;   // プリンターは、 RAWデータ形式のドキュメントのみを受け取る
        public const int PRINTER_ACCESS_USE = 0x00000008;   // OpenPrinterで要求するアクセス権(印刷・状態取得)
    
        /// <summary>
        /// GetPrinterStatus tests only DOOR_OPEN, PAPER_OUT, PAPER_PROBLEM, OUTPUT_BIN_FULL,
        /// USER_INTERVENTION and PAPER_JAM from this list, in that order; every other bit falls
        /// through to NORMAL.
        /// </summary>
        public const int PRINTER_STATUS_BUSY					= 0x00000200;	//ビジー
        public const int PRINTER_STATUS_DOOR_OPEN				= 0x00400000;	//ドアオープン中
        public const int PRINTER_STATUS_ERROR					= 0x00000002;	//エラー中
        public const int PRINTER_STATUS_INITIALIZING			= 0x00008000;	//初期化中
        public const int PRINTER_STATUS_IO_ACTIVE				= 0x00000100;	//I/O 可能
        public const int PRINTER_STATUS_MANUAL_FEED				= 0x00000020;	//手差し給紙
        public const int PRINTER_STATUS_NO_TONER				= 0x00040000;	//トナー不足
        public const int PRINTER_STATUS_NOT_AVAILABLE			= 0x00001000;
        public const int PRINTER_STATUS_OFFLINE					= 0x00000080;	//オフライン
        public const int PRINTER_STATUS_OUT_OF_MEMORY			= 0x00200000;	//メモリ不足
        public const int PRINTER_STATUS_OUTPUT_BIN_FULL			= 0x00000800;	//出力トレイが一杯
        public const int PRINTER_STATUS_PAGE_PUNT				= 0x00080000;	//未印刷
        public const int PRINTER_STATUS_PAPER_JAM				= 0x00000008;
        public const int PRINTER_STATUS_PAPER_OUT				= 0x00000010;	//用紙切れ
        public const int PRINTER_STATUS_PAPER_PROBLEM			= 0x00000040;
        public const int PRINTER_STATUS_PAUSED					= 0x00000001;	//一時停止
        public const int PRINTER_STATUS_PENDING_DELETION		= 0x00000004;	//削除
        public const int PRINTER_STATUS_PRINTING				= 0x00000400;	//印刷中
        public const int PRINTER_STATUS_PROCESSING				= 0x00004000;
        public const int PRINTER_STATUS_TONER_LOW				= 0x00020000;	//もうすぐ用紙切れ
        public const int PRINTER_STATUS_USER_INTERVENTION		= 0x00100000;	//エラー(詰まり紙等)
        public const int PRINTER_STATUS_WAITING					= 0x00002000;	//印刷待機中
        public const int PRINTER_STATUS_WARMING_UP				= 0x00010000;	//予熱中

		/// <summary>
		/// Its names follow define's UPD_STATUS_ values 0 to 6, except that position 4 is BEZEL
		/// where define has PAPER_FULL.
		/// </summary>
		private enum SK1_STATUS {
			NORMAL,
			DOOR_OPEN,
			PAPER_END,
			NEAR_END,
			BEZEL,
			OTHER_ERR,
			PAPER_JAM
		};

        /// <summary>
        /// Same registry path as API_REG_LOCATE apart from letter case.
        /// </summary>
        public const string REG_LOCATE = @"software\VelnerixElec\VelnerixUtilityPrinterDriver";
        public const string INSTALL_DIR_KEY = "INSTALL_DIR";

        #region 共有メモリ
        //ウエイトプロシージャで指定するフラグ
        public const int PROC_READ_START = 1;
        public const int PROC_READ_STOP = 2;
        public const int PROC_READ_CLOSE = 3;

        /// <summary>
        /// EnableLM and DisableLM open the block by this name with write access.
        /// </summary>
        public const string SHARED_MEMORY_NAME = "PrinterStatusManagerSharedMemory";
        public const int SHARED_MEMORY_SIZE = 0x00000080;
        public const int SHM_COMMAND = 0x00000000;
        #endregion

		/// <summary>
		/// Returned as is by PrinterApi.GetApiVersion.
		/// </summary>
		public const int SDK_VERSION = 203;
	}
}
