namespace UpdSdk
{
	/// <summary>
	/// コマンドを設定する際に使うフォーマット
	/// </summary>
	public struct UpdDriverFormat
	{
		/// <summary>
		/// Each field is an int that holds one setting, in the same order as the keys in ini_cmd,
		/// from initialize to mode.
		/// </summary>
		public int Initialize;
		public int PaperSetting;
		public int PaperWidth;
		public int ReversePrint;
		public int Density;
		public int Compress;
		public int WaterMark;
		public int E_journal;
		public int Autores;
		public int First;
		public int Remote;
		public int Mail;
		public int Timeout;
		public int Mode;
	}

	/// <summary>
	/// The static fields here start null and are filled in by PrintData.GetDriverFolder, so read
	/// them only after that call.
	/// </summary>
	class global
	{
		/// <summary>
		/// InstallDir is joined straight to the printer name, so it has to end with a path
		/// separator.
		/// </summary>
		public static string InstallDir;
		public static string INIFILE_NAME ;

		//ｺﾏﾝﾄﾞﾃｰﾌﾞﾙ(ｺﾏﾝﾄﾞ文字列定数)
		public static string[] ini_cmd =
{
    "initialize=",		//0x00
    "paper=",			//0x01
    "width=",			//0x02
    "reverse=",			//0x03
    "density=",			//0x04
    "compress=",		//0x05
    "watermark=",		//0x06
    "journal=",			//0x07
    "autores=",			//0x08
    "first=",			//0x09
    "remote=",			//0x0A
    "mail=",			//0x0B
    "timeout=",			//0x0C
    "mode=",			//0x0D
    "docstartmacro=",		//0x0E
    "docendmacro=",		//0x0F
    "jobstartmacro=",		//0x10
    "jobendmacro=",		//0x11
    null
  };
	}
}
