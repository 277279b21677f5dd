using System.Linq;

namespace Earthbound_PSI_Animation_Editor
{
    class PSIAnim
    {
        public const int AnimCount = 34;
        public const int TileBaseAddress = 0xC0200; //the address the tiles we'll load from are loaded to
        public const int TableStart = 0xCF24D; //the table of animation data
        public const int ArrStart = 0xCF78F; //the pointers to the tile arrangements
        public const int PalStart = 0xCF67F; //the address of the full color palettes
        public const int TableLength = 12;//how many bytes are in a table entry

        public int TilePointer //the pointer to its tiles
        {
            get { return tilepointer; }
            set { tilepointer = value; }
        }

        public int ArrPointer //the pointer to its arrangement
        {
            get { return arrpointer; }
            set { arrpointer = value; }
        }

        public byte FrameDur
        {
            get { return framedur; }
            set { framedur = value; }
        }

        public byte PalDur
        {
            get { return paldur; }
            set { paldur = value; }
        }

        public byte Frames
        {
            get { return frames; }
            set { frames = value; }
        }
        
        public byte EnemyColorDur
        {
            get { return enemcoldur; }
            set { enemcoldur = value; }
        }

        public System.Drawing.Color EnemFlash
        {
            get { return enemflash; }
            set { enemflash = value; }
        }

        public int Tileset
        {
            get { return tileset; }
            set { tileset = value; }
        }

        public int CompTilesetLength
        {
            get { return comptilelength; }
            set { comptilelength = value; }
        }

        public int CompArrLength
        {
            get { return comparrlength; }
            set { comparrlength = value; }
        }

        int tilepointer = 0;
        int arrpointer = 0;
        int tileset = 0;
        int comptilelength = 0;
        int comparrlength = 0;
        byte framedur = 0;
        byte paldur = 0;
        byte frames = 0;
        System.Drawing.Color enemflash;
        System.Drawing.Color[] palcol = new System.Drawing.Color[4];//the different color sets
        byte enemcoldur = 0;
        /// <summary>
        /// Indexed [frame, row, column]. The 256 frames cover every value the byte Frames
        /// can hold, so each instance always carries 256*32*32 = 262,144 bytes whatever Frames
        /// says.
        /// </summary>
        byte[,,] arr = new byte[256, 32, 32];

        public PSIAnim()
        {
            // Each slot starts as an empty Color until SetColor fills it.
            for (int z = 0; z < 4; z++) palcol[z] = new System.Drawing.Color();
        }

        public PSIAnim(PSIAnim other)
        {
            TilePointer = other.TilePointer;
            ArrPointer = other.ArrPointer;
            FrameDur = other.FrameDur;
            PalDur = other.PalDur;
            Frames = other.Frames;
            EnemyColorDur = other.EnemyColorDur;
            EnemFlash = other.EnemFlash;
            Tileset = other.Tileset;
            CompTilesetLength = other.CompTilesetLength;
            CompArrLength = other.CompArrLength;
            // Copies all 256 frames, not just Frames of them, so tiles past the frame count carry
            // over too. The copy has its own grid and palette arrays, and Color is a struct, so
            // later edits to one object never reach the other.
            for (int frame = 0; frame < 256; frame++)
                for (int column = 0; column < 32; column++)
                    for (int row = 0; row < 32; row++)
                        SetTile(frame, row, column, other.GetTile(frame, row, column));
            for (int i = 0; i < 4; i++)
                SetColor(i, other.GetColor(i));
        }

        /// <summary>
        /// frame must be 0-255 and row, column 0-31; anything else throws IndexOutOfRangeException.
        /// </summary>
        public byte GetTile(int frame, int row, int column)
        {
            return arr[frame, row, column];
        }

        public void SetTile(int frame, int row, int column, byte value)
        {
            arr[frame, row, column] = value;
        }

        /// <summary>
        /// index must be 0-3, the length of palcol.
        /// </summary>
        public System.Drawing.Color GetColor(int index)
        {
            return palcol[index];
        }

        public void SetColor(int index, System.Drawing.Color color)
        {
            palcol[index] = color;
        }
    }
}
