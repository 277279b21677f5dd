using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Earthbound_PSI_Animation_Editor
{
	/// <summary>
	/// A headered 4 MB HiROM image: 0x200 bytes of copier header, then the banks $C0-$FF.
	/// </summary>
	class EBRom
	{
		const int ROMSize = 0x400200;
		const int ExpandedStart = 0x300200; //the expanded part, where blocks that outgrow their room go
		const int MaxTileset = 0x1000; //256 tiles of 16 bytes
		const int MaxArr = 0x40000; //256 frames of 32x32 tiles

		public string[] AnimNames = {
			"PSI Rockin α", "PSI Rockin β", "PSI Rockin γ", "PSI Rockin Ω",
			"PSI Fire α", "PSI Fire β", "PSI Fire γ", "PSI Fire Ω",
			"PSI Freeze α", "PSI Freeze β", "PSI Freeze γ", "PSI Freeze Ω",
			"PSI Thunder α", "PSI Thunder β", "PSI Thunder γ", "PSI Thunder Ω",
			"PSI Flash α", "PSI Flash β", "PSI Flash γ", "PSI Flash Ω",
			"PSI Starstorm α", "PSI Starstorm Ω",
			"Lifeup α", "Lifeup β", "Lifeup γ", "Lifeup Ω",
			"Healing α", "Healing β", "Healing γ", "Healing Ω",
			"Shield", "PSI Shield", "Offense up", "Defense down" };

		byte[] rom;

		/// <summary>
		/// Returns -1 when the file isn't a headered 4 MB image, else 0.
		/// </summary>
		public int OpenROM(string path)
		{
			byte[] data = File.ReadAllBytes(path);
			if(data.Length != ROMSize)
				return -1;
			rom = data;
			return 0;
		}

		public void WriteROM(string path)
		{
			File.WriteAllBytes(path,rom);
		}

		/// <summary>
		/// Returns 0, or -(i+1) when animation i's tileset fails to decompress and
		/// -(PSIAnim.AnimCount+i+1) when its arrangement does.
		/// </summary>
		public int LoadAnims(PSIAnim[] anims, ref Tileset[] tilesets)
		{
			byte[] buf;
			int length = 0, comp;
			for(int i=0;i<PSIAnim.AnimCount;i++)
			{
				int entry = PSIAnim.TableStart+i*PSIAnim.TableLength;
				anims[i] = new PSIAnim();
				anims[i].TilePointer = ReadInt(entry)-0xC00000+0x200;
				anims[i].FrameDur = rom[entry+4];
				anims[i].PalDur = rom[entry+5];
				anims[i].Frames = rom[entry+6];
				anims[i].EnemyColorDur = rom[entry+7];
				anims[i].EnemFlash = ToColor(entry+8);
				anims[i].ArrPointer = ReadInt(PSIAnim.ArrStart+i*4)-0xC00000+0x200;
				for(int c=0;c<4;c++)
					anims[i].SetColor(c,ToColor(PSIAnim.PalStart+i*8+c*2));
				buf = new byte[MaxTileset];
				comp = Decompress(anims[i].TilePointer,buf,ref length);
				if(comp < 0)
					return -(i+1);
				anims[i].CompTilesetLength = comp;
				Array.Resize(ref buf,length);
				tilesets[i] = new Tileset(buf,anims[i]);
				buf = new byte[MaxArr];
				comp = Decompress(anims[i].ArrPointer,buf,ref length);
				if(comp < 0)
					return -(PSIAnim.AnimCount+i+1);
				anims[i].CompArrLength = comp;
				for(int f=0;f<anims[i].Frames;f++)
				{
					for(int r=0;r<32;r++)
					{
						for(int c=0;c<32;c++)
							anims[i].SetTile(f,r,c,buf[f*1024+r*32+c]);
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns 0, or -(i+1) when animation i's data finds no room.
		/// </summary>
		public int WriteAnims(PSIAnim[] anims, Tileset[] tilesets)
		{
			for(int i=0;i<PSIAnim.AnimCount;i++)
			{
				int entry = PSIAnim.TableStart+i*PSIAnim.TableLength;
				int pointer, room, colour;
				rom[entry+4] = anims[i].FrameDur;
				rom[entry+5] = anims[i].PalDur;
				rom[entry+6] = anims[i].Frames;
				rom[entry+7] = anims[i].EnemyColorDur;
				colour = anims[i].EnemFlash.R/8 | (anims[i].EnemFlash.G/8)<<5 | (anims[i].EnemFlash.B/8)<<10;
				rom[entry+8] = (byte)colour;
				rom[entry+9] = (byte)(colour>>8);
				pointer = anims[i].TilePointer;
				room = anims[i].CompTilesetLength;
				if(WriteBlock(Compress(tilesets[i].Data),entry,ref pointer,ref room) < 0)
					return -(i+1);
				anims[i].TilePointer = pointer;
				anims[i].CompTilesetLength = room;
				byte[] arr = new byte[anims[i].Frames*1024];
				for(int f=0;f<anims[i].Frames;f++)
				{
					for(int r=0;r<32;r++)
					{
						for(int c=0;c<32;c++)
							arr[f*1024+r*32+c] = anims[i].GetTile(f,r,c);
					}
				}
				pointer = anims[i].ArrPointer;
				room = anims[i].CompArrLength;
				if(WriteBlock(Compress(arr),PSIAnim.ArrStart+i*4,ref pointer,ref room) < 0)
					return -(i+1);
				anims[i].ArrPointer = pointer;
				anims[i].CompArrLength = room;
			}
			return 0;
		}

		/// <summary>
		/// Writes block at pointer when it fits the room there, else after the last non-zero byte
		/// of the expanded part, in one bank, and points pointerAt at it. Returns -1 when no room
		/// is left.
		/// </summary>
		private int WriteBlock(byte[] block, int pointerAt, ref int pointer, ref int room)
		{
			if(block.Length > room)
			{
				int free = ROMSize;
				while(free > ExpandedStart && rom[free-1] == 0)
					free--;
				if((free-0x200)>>16 != (free-0x200+block.Length-1)>>16)
					free = (((free-0x200)>>16)+1<<16)+0x200;
				if(free+block.Length > ROMSize)
					return -1;
				pointer = free;
				room = block.Length;
			}
			Array.Copy(block,0,rom,pointer,block.Length);
			int address = pointer-0x200+0xC00000;
			for(int b=0;b<4;b++)
				rom[pointerAt+b] = (byte)(address>>(b*8));
			return 0;
		}

		/// <summary>
		/// Decompresses the block at offset start into output and sets length to the bytes
		/// written. Returns the compressed bytes read, end mark included, or -1 when the data is
		/// broken or outgrows output.
		/// </summary>
		private int Decompress(int start, byte[] output, ref int length)
		{
			int pos = start, outPos = 0;
			while(true)
			{
				if(pos < 0 || pos >= rom.Length)
					return -1;
				int head = rom[pos++];
				if(head == 0xFF)
					break;
				int cmd = head>>5;
				int len = (head&0x1F)+1;
				if(cmd == 7)
				{
					// The long form: bits 2-4 the command, bits 0-1 and the next byte the length.
					cmd = (head>>2)&7;
					if(cmd == 7 || pos >= rom.Length)
						return -1;
					len = ((head&3)<<8 | rom[pos++])+1;
				}
				int args = cmd == 0 ? len : (cmd == 1 || cmd == 3 ? 1 : 2);
				if(pos+args > rom.Length || outPos+(cmd == 2 ? len*2 : len) > output.Length)
					return -1;
				int src = rom[pos]<<8 | (args > 1 ? rom[pos+1] : 0);
				for(int k=0;k<len;k++)
				{
					switch(cmd)
					{
						case 0:
							output[outPos++] = rom[pos+k];
							break;
						case 1:
							output[outPos++] = rom[pos];
							break;
						case 2:
							output[outPos++] = rom[pos];
							output[outPos++] = rom[pos+1];
							break;
						case 3:
							output[outPos++] = (byte)(rom[pos]+k);
							break;
						default:
							int from = cmd == 6 ? src-k : src+k;
							if(from < 0 || from >= outPos)
								return -1;
							byte value = output[from];
							if(cmd == 5)
							{
								byte reversed = 0;
								for(int b=0;b<8;b++)
									reversed |= (byte)(((value>>b)&1)<<(7-b));
								value = reversed;
							}
							output[outPos++] = value;
							break;
					}
				}
				pos += args;
			}
			length = outPos;
			return pos-start;
		}

		/// <summary>
		/// Runs of one byte become command 1 and the rest command 0, the long form past 32 bytes.
		/// </summary>
		private byte[] Compress(byte[] data)
		{
			List<byte> output = new List<byte>();
			int literal = 0;
			for(int i=0;i<=data.Length;)
			{
				int run = 0;
				while(i+run < data.Length && run < 1024 && data[i+run] == data[i])
					run++;
				if(literal > 0 && (run >= 3 || literal == 1024 || i == data.Length))
				{
					AddHeader(output,0,literal);
					for(int k=i-literal;k<i;k++)
						output.Add(data[k]);
					literal = 0;
				}
				if(i == data.Length)
					break;
				if(run >= 3)
				{
					AddHeader(output,1,run);
					output.Add(data[i]);
					i += run;
				}
				else
				{
					literal++;
					i++;
				}
			}
			output.Add(0xFF);
			return output.ToArray();
		}

		private void AddHeader(List<byte> output, int cmd, int len)
		{
			if(len <= 32)
				output.Add((byte)(cmd<<5 | (len-1)));
			else
			{
				output.Add((byte)(0xE0 | cmd<<2 | (len-1)>>8));
				output.Add((byte)(len-1));
			}
		}

		private int ReadInt(int offset)
		{
			return rom[offset] | rom[offset+1]<<8 | rom[offset+2]<<16 | rom[offset+3]<<24;
		}

		/// <summary>
		/// A SNES colour word: bits 0-4 red, 5-9 green, 10-14 blue, each times 8.
		/// </summary>
		private Color ToColor(int offset)
		{
			int word = rom[offset] | rom[offset+1]<<8;
			return Color.FromArgb((word&0x1F)*8,((word>>5)&0x1F)*8,((word>>10)&0x1F)*8);
		}
	}
}
