/*
 * Opens a named memory map that must already exist and writes 32-bit values at the offsets in
 * Offset; LMCommand supplies the command values. Close disposes the view before the map.
 */
using System.IO.MemoryMappedFiles;

namespace UpdSdk
{
	/// <summary>
	/// ステータスマネージャーが作成した名前付き共有メモリを開いて書き込む
	/// </summary>
	class SharedMemory
	{
		public enum Offset
		{
			COMMAND = int_define.SHM_COMMAND
		}

		public enum LMCommand
		{
			ENABLE = int_define.PROC_READ_START,
			DISABLE = int_define.PROC_READ_STOP
		}

		private MemoryMappedFile map;
		private MemoryMappedViewAccessor view;

		/// <summary>
		/// 既存の共有メモリを開く。無ければ例外を投げる
		/// </summary>
		public static SharedMemory Open(string name, SharedMemoryAccessMode mode)
		{
			SharedMemory sm = new SharedMemory();
			sm.map = MemoryMappedFile.OpenExisting(name, (MemoryMappedFileRights)mode);
			// Offset 0 with size 0 maps the whole region; any mode other than Read gets a write
			// view.
			sm.view = sm.map.CreateViewAccessor(0, 0, mode == SharedMemoryAccessMode.Read ? MemoryMappedFileAccess.Read : MemoryMappedFileAccess.Write);
			return sm;
		}

		public void WriteInt32(int offset, int value)
		{
			view.Write(offset, value);
		}

		public void Close()
		{
			view.Dispose();
			map.Dispose();
		}
	}
}
