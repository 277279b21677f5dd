/*
 * Checks EBRom on TestRom images written to temporary files: opening, loading, the error codes of
 * broken blocks, and writing back. Loads are compared down to the pixels and tile numbers of the
 * hand-made blocks. Writes are checked by saving, reopening with a fresh EBRom and comparing what
 * loads, including where grown blocks moved.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace Earthbound_PSI_Animation_Editor.Tests
{
	public class EBRomTests
	{
		static EBRom Open(byte[] rom)
		{
			EBRom ROM = new EBRom();
			Assert.Equal(0,ROM.OpenROM(TestRom.Write(rom)));
			return ROM;
		}

		/// <summary>
		/// LoadAnims fills the tilesets array in place, so the caller's array holds the tiles even
		/// though only this local copy is passed by ref.
		/// </summary>
		static int Load(EBRom ROM, PSIAnim[] anims, Tileset[] tilesets)
		{
			return ROM.LoadAnims(anims,ref tilesets);
		}

		[Fact]
		public void OpenROM_RefusesAFileOfTheWrongSize()
		{
			// 0x400000 bytes is the image without its 0x200-byte header, so it fails the check
			// against 0x400200.
			Assert.Equal(-1,new EBRom().OpenROM(TestRom.Write(new byte[0x400000])));
		}

		[Fact]
		public void LoadAnims_ReadsEntryColoursTilesAndFrames()
		{
			PSIAnim[] anims = new PSIAnim[PSIAnim.AnimCount];
			Tileset[] tilesets = new Tileset[PSIAnim.AnimCount];
			Assert.Equal(0,Load(Open(TestRom.Build()),anims,tilesets));
			Assert.Equal(new byte[] { 3, 4, 2, 5 },new byte[] { anims[0].FrameDur, anims[0].PalDur, anims[0].Frames, anims[0].EnemyColorDur });
			// The entry's colour word 0x0C41 holds red 1, green 2 and blue 3, each times 8.
			Assert.Equal(Color.FromArgb(8,16,24),anims[0].EnemFlash);
			Assert.Equal(Color.FromArgb(0,248,0),anims[0].GetColor(2));
			// Decompress counts the bytes read, end mark included, so these equal the whole
			// hand-made blocks: 9 and 16 bytes.
			Assert.Equal(TestRom.Tileset0.Length,anims[0].CompTilesetLength);
			Assert.Equal(TestRom.Arr0Data.Length,anims[0].CompArrLength);
			// tile 0 row 0: colour 1 at the left, 2 at the right; tile 1 all colour 1; tile 2 blank
			Assert.Equal(Color.FromArgb(248,0,0).ToArgb(),tilesets[0].GetTile(0).GetPixel(0,0).ToArgb());
			Assert.Equal(Color.FromArgb(0,248,0).ToArgb(),tilesets[0].GetTile(0).GetPixel(7,0).ToArgb());
			Assert.Equal(Color.FromArgb(0,0,0).ToArgb(),tilesets[0].GetTile(0).GetPixel(3,1).ToArgb());
			Assert.Equal(Color.FromArgb(248,0,0).ToArgb(),tilesets[0].GetTile(1).GetPixel(3,5).ToArgb());
			// Tileset0 decodes to 32 bytes, which is two tiles, so tile 2 is the shared blank
			// bitmap, whose pixels are transparent.
			Assert.Equal(0,tilesets[0].GetTile(2).GetPixel(0,0).A);
			byte[] frame0 = { 0xFE, 0xFF, 0x00, 0x00, 0xFF, 0xFE, 0x7F, 0 };
			byte[] frame1 = { 0xFF, 0x00, 0x00, 0xFF, 0xFE, 0x7F, 0, 0 };
			for(int c=0;c<8;c++)
			{
				Assert.Equal(frame0[c],anims[0].GetTile(0,0,c));
				Assert.Equal(frame1[c],anims[0].GetTile(1,0,c));
			}
			// Frame 1 is a forward copy from position 1 into itself, so its last byte repeats
			// output[1024], which came from output[1], FF.
			Assert.Equal(0xFF,anims[0].GetTile(1,31,31));
			Assert.Equal(7,anims[1].GetTile(0,0,0));
		}

		/// <summary>
		/// Each case points animation 3's tileset or arrangement at the block, so the codes are -4
		/// or -(AnimCount+4). The 4097-byte case is four 1024-byte runs plus one literal byte, one
		/// past the 0x1000 limit.
		/// </summary>
		[Theory]
		[InlineData(false,0x100500,new byte[] { 0x80, 0x00, 0x05, 0xFF },-4)] // copy from a position not yet written
		[InlineData(true,0x100500,new byte[] { 0xFC, 0x00, 0xFF },-(PSIAnim.AnimCount+4))] // command 7 in the long form
		[InlineData(false,0x100500,new byte[] { 0xE7, 0xFF, 0, 0xE7, 0xFF, 0, 0xE7, 0xFF, 0, 0xE7, 0xFF, 0, 0x00, 0x00, 0xFF },-4)] // 4097 bytes of tiles
		[InlineData(false,0x4001FF,new byte[] { 0x05 },-4)] // reads past the end
		public void LoadAnims_BrokenBlockGivesItsAnimationsCode(bool arrangement, int offset, byte[] block, int code)
		{
			byte[] rom = TestRom.Build();
			block.CopyTo(rom,offset);
			TestRom.Pointer(rom,arrangement ? PSIAnim.ArrStart+3*4 : PSIAnim.TableStart+3*PSIAnim.TableLength,offset);
			Assert.Equal(code,Load(Open(rom),new PSIAnim[PSIAnim.AnimCount],new Tileset[PSIAnim.AnimCount]));
		}

		[Fact]
		public void WriteAnims_KeepsABlockThatFitsAndMovesOneThatGrows()
		{
			byte[] rom = TestRom.Build();
			// The scan for free space stops just after this byte, at 0x3101F1. The grown 23-byte
			// tileset would cross from bank 0x30 into 0x31, so WriteBlock moves it to the bank
			// start, 0x310200.
			rom[0x3101F0] = 1; // what follows leaves too little room before the bank ends
			EBRom ROM = Open(rom);
			PSIAnim[] anims = new PSIAnim[PSIAnim.AnimCount];
			Tileset[] tilesets = new Tileset[PSIAnim.AnimCount];
			Load(ROM,anims,tilesets);
			anims[0].FrameDur = 9;
			anims[0].EnemFlash = Color.FromArgb(248,0,8);
			for(int c=0;c<40;c++)
				anims[0].SetTile(0,2+c/32,c%32,(byte)(c*7));
			anims[1].SetTile(0,0,0,9);
			Assert.Equal(0,ROM.WriteAnims(anims,tilesets));
			// Animation 0's unchanged tileset recompresses to 23 bytes against 9 of room, so it
			// moves; its arrangement grows as well and goes after it.
			Assert.Equal(0x310200,anims[0].TilePointer);
			Assert.True(anims[0].ArrPointer > 0x310200);
			// Animation 1's new arrangement compresses to 6 bytes, its old room, so it stays put.
			Assert.Equal(TestRom.Arr1,anims[1].ArrPointer);
			string path = Path.GetTempFileName();
			ROM.WriteROM(path);
			EBRom fresh = new EBRom();
			PSIAnim[] reloaded = new PSIAnim[PSIAnim.AnimCount];
			Tileset[] reloadedTilesets = new Tileset[PSIAnim.AnimCount];
			Assert.Equal(0,fresh.OpenROM(path));
			Assert.Equal(0,Load(fresh,reloaded,reloadedTilesets));
			Assert.Equal(9,reloaded[0].FrameDur);
			Assert.Equal(anims[0].EnemFlash,reloaded[0].EnemFlash);
			Assert.Equal(tilesets[0].Data,reloadedTilesets[0].Data);
			for(int f=0;f<2;f++)
			{
				for(int r=0;r<32;r++)
				{
					for(int c=0;c<32;c++)
						Assert.Equal(anims[0].GetTile(f,r,c),reloaded[0].GetTile(f,r,c));
				}
			}
			Assert.Equal(9,reloaded[1].GetTile(0,0,0));
			Assert.Equal(TestRom.Arr1,reloaded[1].ArrPointer);
		}

		[Fact]
		public void WriteAnims_GivesTheAnimationsCodeWhenNoRoomIsLeft()
		{
			byte[] rom = TestRom.Build();
			// With the last byte set there is no free space at all, so animation 0's grown tileset
			// has nowhere to go and WriteAnims gives -1.
			rom[0x4001FF] = 1;
			EBRom ROM = Open(rom);
			PSIAnim[] anims = new PSIAnim[PSIAnim.AnimCount];
			Tileset[] tilesets = new Tileset[PSIAnim.AnimCount];
			Load(ROM,anims,tilesets);
			Assert.Equal(-1,ROM.WriteAnims(anims,tilesets));
		}
	}
}
