using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Earthbound_PSI_Animation_Editor
{
	/// <summary>
	/// Reads a bitmap's pixels from one copy taken by Lock, instead of a Bitmap.GetPixel call each.
	/// </summary>
	class FastPixel
	{
		Bitmap bitmap;
		BitmapData bits;
		int[] pixels;

		public void New(Bitmap bmp)
		{
			bitmap = bmp;
		}

		public void Lock()
		{
			bits = bitmap.LockBits(new Rectangle(0,0,bitmap.Width,bitmap.Height),ImageLockMode.ReadOnly,PixelFormat.Format32bppArgb);
			pixels = new int[bitmap.Width*bitmap.Height];
			Marshal.Copy(bits.Scan0,pixels,0,pixels.Length);
		}

		public Color GetPixel(int x, int y)
		{
			return Color.FromArgb(pixels[y*bitmap.Width+x]);
		}

		/// <summary>
		/// Only reads are made, so there are no pixels for setPixels to write back.
		/// </summary>
		public void Unlock(bool setPixels)
		{
			bitmap.UnlockBits(bits);
		}
	}
}
