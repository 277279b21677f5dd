using System.IO;

namespace Earthbound_PSI_Animation_Editor.Tests
{
	/// <summary>
	/// A blank 0x400200-byte image with every animation's table entry, palette and pointers set.
	/// Animation 0 has hand-made blocks using commands 0-6 and the long form, animation 1 an
	/// arrangement of one tile, and the rest share one empty block.
	/// </summary>
	static class TestRom
	{
		public const int Tiles0 = 0x100200, Arr0 = 0x100300, Arr1 = 0x100380, Empty = 0x100400;

		// 80 01, 14 zeros (tile 0); FF 00 eight times (tile 1).
		public static readonly byte[] Tileset0 = { 0x01, 0x80, 0x01, 0x2D, 0x00, 0x47, 0xFF, 0x00, 0xFF };
		// Frame 0: FE FF 00 (incrementing), 00 FF FE (backwards copy), 7F (bit-reversed copy),
		// 1017 zeros (long run); frame 1: the 1024 bytes from position 1, a copy into itself.
		public static readonly byte[] Arr0Data = { 0x62, 0xFE, 0xC2, 0x00, 0x02, 0xA0, 0x00, 0x00, 0xE7, 0xF8, 0x00, 0xF3, 0xFF, 0x00, 0x01, 0xFF };
		public static readonly byte[] Arr1Data = { 0x00, 0x07, 0xE7, 0xFE, 0x00, 0xFF };

		public static byte[] Build()
		{
			byte[] rom = new byte[0x400200];
			for(int i=0;i<PSIAnim.AnimCount;i++)
			{
				int entry = PSIAnim.TableStart+i*PSIAnim.TableLength;
				Pointer(rom,entry,i == 0 ? Tiles0 : Empty);
				Pointer(rom,PSIAnim.ArrStart+i*4,i == 0 ? Arr0 : (i == 1 ? Arr1 : Empty));
				rom[entry+4] = 3;
				rom[entry+5] = 4;
				rom[entry+6] = (byte)(i == 0 ? 2 : 1);
				rom[entry+7] = 5;
				rom[entry+8] = 0x41; // red 1, green 2, blue 3
				rom[entry+9] = 0x0C;
				// colours 0-3: black, red, green, blue
				rom[PSIAnim.PalStart+i*8+2] = 0x1F;
				rom[PSIAnim.PalStart+i*8+4] = 0xE0;
				rom[PSIAnim.PalStart+i*8+5] = 0x03;
				rom[PSIAnim.PalStart+i*8+7] = 0x7C;
			}
			Tileset0.CopyTo(rom,Tiles0);
			Arr0Data.CopyTo(rom,Arr0);
			Arr1Data.CopyTo(rom,Arr1);
			rom[Empty] = 0xFF;
			return rom;
		}

		public static void Pointer(byte[] rom, int at, int offset)
		{
			int address = offset-0x200+0xC00000;
			rom[at] = (byte)address;
			rom[at+1] = (byte)(address>>8);
			rom[at+2] = (byte)(address>>16);
		}

		public static string Write(byte[] rom)
		{
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path,rom);
			return path;
		}
	}
}
