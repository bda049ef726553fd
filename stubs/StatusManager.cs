// Stand-in for the printer's status manager program, not the real one: it creates the shared
// memory "PrinterStatusManagerSharedMemory" (0x80 bytes) that EnableLM/DisableLM write to, and
// reads the command at offset 0. Mono shares named maps only inside one process, so the tests and
// the example compile this file in; the library does not.
using System;
using System.IO.MemoryMappedFiles;

class StatusManager : IDisposable
{
	private MemoryMappedFile map = MemoryMappedFile.CreateNew("PrinterStatusManagerSharedMemory", 0x80);

	public int Command
	{
		get
		{
			using (MemoryMappedViewAccessor view = map.CreateViewAccessor())
			{
				return view.ReadInt32(0);
			}
		}
	}

	public void Dispose()
	{
		map.Dispose();
	}
}
