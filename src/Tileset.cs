using System.Drawing;

namespace Earthbound_PSI_Animation_Editor
{
	/// <summary>
	/// An animation's 2bpp tiles, 16 bytes each, drawn once into 8x8 bitmaps in its 4 colours.
	/// </summary>
	class Tileset
	{
		static Bitmap blank = new Bitmap(8,8);
		byte[] data = new byte[0];
		Bitmap[] tiles = new Bitmap[0];

		public Tileset()
		{
		}

		public Tileset(byte[] data, PSIAnim anim)
		{
			this.data = data;
			tiles = new Bitmap[data.Length/16];
			for(int n=0;n<tiles.Length;n++)
			{
				tiles[n] = new Bitmap(8,8);
				// Byte 2y holds bit 0 and byte 2y+1 bit 1 of row y's colours, bit 7 leftmost.
				for(int y=0;y<8;y++)
				{
					for(int x=0;x<8;x++)
						tiles[n].SetPixel(x,y,anim.GetColor(((data[n*16+y*2]>>(7-x))&1) | (((data[n*16+y*2+1]>>(7-x))&1)<<1)));
				}
			}
		}

		public byte[] Data
		{
			get { return data; }
		}

		/// <summary>
		/// A tile number past the data gives a blank tile.
		/// </summary>
		public Bitmap GetTile(int n)
		{
			if(n < tiles.Length)
				return tiles[n];
			return blank;
		}
	}
}
