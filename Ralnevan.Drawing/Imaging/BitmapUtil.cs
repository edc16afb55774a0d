using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Ralnevan.Drawing.Imaging
{
	/// <summary>
	/// The native path needs gdi32/user32; CopyToBpp falls back to managed code on other platforms.
	/// </summary>
	public static class BitmapUtil
	{
		#region System Api

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		[DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr hwnd);

		[DllImport("gdi32.dll")]
		private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("user32.dll")]
		private static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

		[DllImport("gdi32.dll")]
		private static extern int DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("gdi32.dll")]
		private static extern int BitBlt(IntPtr hdcDst, int xDst, int yDst,int w, int h, IntPtr hdcSrc,int xSrc, int ySrc, int rop);

		[DllImport("gdi32.dll")]
		static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO bmi,uint Usage, out IntPtr bits,IntPtr hSection, uint dwOffset);

		#endregion
		
		#region Cropping

		/// <summary>
		/// Raster-operation code passed to BitBlt for a straight copy.
		/// </summary>
		private static int SRCCOPY			 = 13369376;
		private static uint BI_RGB           = 0;
		private static uint DIB_RGB_COLORS   = 0;
		
		/// <summary>
		/// Marshalled to CreateDIBSection, so field order and types must stay as they are: a
		/// 40-byte header followed by a 256-entry colour table.
		/// </summary>
		private struct BITMAPINFO 
		{
			public uint biSize;
			public int biWidth;
			public int biHeight;
			public Int16 biPlanes;
			public Int16 biBitCount;
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
			public uint[] cols;
		}

		//---------------------------------------------------------

		public static Bitmap CropTight(Bitmap bmp)
		{
			// -1 on any side means "use the tight content bound" for that side.
			return Crop(bmp, -1,-1,-1,-1);
		}

		public static Bitmap Crop(Bitmap bmp, int x, int y)
		{
			return Crop(bmp,x,y,-1,-1);
		}

		//------------------------------------------------------------------------------
		// Crop the bitmap to the tightest rectangle that contains all the
		// non-white pixels in the bitmap or to the values specified.
		//------------------------------------------------------------------------------
		public unsafe static Bitmap Crop(Bitmap bmp, int left, int top, int right, int bottom)
		{
			// Scanning works on 1 bpp data only, so the returned bitmap is always 1 bpp, whatever
			// the input format.
			int bpp = PixelDepth(bmp.PixelFormat);
			if (bpp != 1)
			{ 
				bmp = ConvertTo1Bpp(bmp);
				bpp = PixelDepth(bmp.PixelFormat);
			}

			BitmapData data = bmp.LockBits(new Rectangle(0,0,bmp.Width,bmp.Height),ImageLockMode.ReadOnly,bmp.PixelFormat);

			int Top = bmp.Height;
			int Bottom = 0;
			int Left = bmp.Width;
			int Right = 0;

			int byteOffset = 0;

			byte* pPixel = (byte*) data.Scan0;
			byte tmpByte = 0;
			for (int y = 0; y < data.Height; y++)
			{
				for (int x = 0; x < data.Width; x++)
				{
					// There are 8 pixels per byte of 1 BPP image data
					int bpBitIndex = x%8;
					// The leftmost pixel is the most significant bit. Example: x=13 gives bit 5 in
					// byte 1, mask 2^(7-5)=4.
					int cbCol = (x - bpBitIndex)/8;
					byteOffset = y * data.Stride + cbCol;
					
					// Load a new byte every 8 pixels
					if (bpBitIndex == 0) 
						tmpByte = pPixel[byteOffset];

					byte mask = (byte) Math.Pow(2,7 - bpBitIndex);
					// A set bit is palette entry 1, which is white in ConvertTo1Bpp, so a clear
					// bit counts as content.
					byte bit = (byte) (((tmpByte & mask) > 0)?0:1);
					
					if (bit > 0)
					{
						// Bottom and Right are stored one past the last content pixel, so they act
						// as exclusive bounds.
						if (Top >= y) 
							Top = y;

						if (Bottom <= y) 
							Bottom = y + 1;

						if (Left >= x) 
							Left = x;

						if (Right <= x) 
							Right = x + 1;
					}
				}
			}
			
			bmp.UnlockBits(data);

			// Right can only still be 0 when no pixel had content.
			if (Right == 0)		// no content: nothing to crop
			{
				Left = 0; Top = 0; Right = bmp.Width; Bottom = bmp.Height;
			}

			// Each explicit value overrides its side on its own. left and top are absolute; right
			// and bottom are margins from the far edges: width 200 with right=10 gives Right=190.
			if (left > -1) Left = left;
			if (top > -1) Top = top;
			if (right> -1) Right = bmp.Width - right;
			if (bottom > -1) Bottom = bmp.Height - bottom;

			int x1 = Left;
			int y1 = Top;
			int w1 = Right - Left;
			int h1 = Bottom - Top;
			Rectangle rc = new Rectangle(x1,y1,w1,h1);
			return bmp.Clone(rc,bmp.PixelFormat);
		}

		/// <summary>
		/// Any format not listed below throws.
		/// </summary>
		public static int PixelDepth(PixelFormat format)
		{
			switch (format)
			{
				case PixelFormat.Format1bppIndexed: 
					return 1;
				case PixelFormat.Format4bppIndexed: 
					return 4;
				case PixelFormat.Format16bppRgb555:
				case PixelFormat.Format16bppRgb565: 
					return 16;
				case PixelFormat.Format24bppRgb: 
					return 24;
				case PixelFormat.Format32bppRgb:
				case PixelFormat.Format32bppPArgb:
				case PixelFormat.Format32bppArgb:
					return 32;
				case PixelFormat.Format8bppIndexed: 
					return 8;
				case PixelFormat.Format48bppRgb: 
					return 48;
				case PixelFormat.Format64bppArgb:
				case PixelFormat.Format64bppPArgb: 
					return 64;
			}
			throw new ApplicationException ("Invalid pixel format");
		}

		//------------------------------------------------------------------------------
		// 1 bit-per-pixel monochrome is the most compact representation for a printer.
		// Convert an image to monochrome with process black (ignore white as the key).
		//------------------------------------------------------------------------------
		public static Bitmap ConvertTo1Bpp(Bitmap bmp)
		{
			return CopyToBpp(bmp, 1, Color.Black);
		}

		public static Bitmap ConvertTo1Bpp(Bitmap bmp, Color color)
		{
			return CopyToBpp(bmp, 1, color);
		}

		private static Bitmap CopyToBpp(Bitmap b, int bpp, Color color)
		{
			// The palette set-up below handles only 2 or 256 colours.
			if (bpp != 1 && bpp != 8) throw new System.ArgumentException("1 or 8", "bpp");
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return CopyToBppManaged(b, bpp, color);		// gdi32/user32 exist on Windows only

			// Plan: build a completely new Bitmap with the new pixel format.
			// Why? Because Bitmap.LockBits doesn't support any pixel 
			// format-changing options.
			//
			// GDI+ took away the ability to do pixel munging, so we have
			// to pull some interop and do it all manually.
			//
			int w = b.Width;
			int h = b.Height;

			// Native GDI objects
			IntPtr hb = b.GetHbitmap();

			// Describe the new bitmap. 
			BITMAPINFO dbmi_copy = new BITMAPINFO();
			// Size of the header fields alone, without the colour table.
			dbmi_copy.biSize = 40;
			dbmi_copy.biWidth = w;
			dbmi_copy.biHeight = h;
			dbmi_copy.biPlanes = 1;
			dbmi_copy.biBitCount = (short) bpp;
			dbmi_copy.biCompression = BI_RGB;
			// For a bitmap, must be rounded to DWORD boundary.  
			// For a 1bpp DIB, each byte has 8 pixels, so one DWORD is 32 bits=32 pixels.
			dbmi_copy.biSizeImage = (uint) ( ((w + 7) & 0xFFFFFFF8) * h / 8);
			dbmi_copy.biXPelsPerMeter = 1000000;
			dbmi_copy.biYPelsPerMeter = 1000000;
			// Gives 2 colours for 1 bpp and 256 for 8 bpp.
			uint ncols = (uint) 1 << bpp;
			dbmi_copy.biClrUsed = ncols;
			dbmi_copy.biClrImportant = ncols;
  
			// Just a blit into the new bitmap will take care of compressing it down.
			// But we have to tell Windows what the colors are: We create an array of
			// RGBQUAD here and fill in reds, blues, greens, and blacks.

			// "colors" has room for max size (256/8bpp): we only fill in as many as are needed
			dbmi_copy.cols = new uint[256];

			if (bpp == 1)
			{
				// Black pixels first, white second (for 1bpp)
				dbmi_copy.cols[0] = MAKERGB(color.R, color.G, color.B);
				dbmi_copy.cols[1] = MAKERGB(255,255,255);
			}
			else 
			{
				// A simple grey scale (for 8bpp)
				for (uint k=0; k<ncols; k++)
				{
					dbmi_copy.cols[k] = MAKERGB((int) k,(int) k,(int) k);
				}
			}

			IntPtr dibits;
			IntPtr hbm_copy = CreateDIBSection(IntPtr.Zero,ref dbmi_copy,DIB_RGB_COLORS, out dibits, IntPtr.Zero, 0);

			IntPtr info = GetDC(IntPtr.Zero);

			// Copy the original into this 1bpp DIB.
			IntPtr srcdc = CreateCompatibleDC(info);
			SelectObject(srcdc, hb);
			IntPtr dstdc = CreateCompatibleDC(info);
			SelectObject(dstdc, hbm_copy);
			// The blit into the palettised DIB is what reduces the colours to the palette.
			BitBlt(dstdc,0,0,w,h,srcdc,0,0, SRCCOPY);

			// Return a managed Bitmap object based on that DIB.
			Bitmap bmpretval = Bitmap.FromHbitmap(hbm_copy);

			// Clean up all our locally-created native objects.
			DeleteDC(srcdc);
			// The DCs are deleted before the bitmaps selected into them, and hbm_copy is deleted
			// only after FromHbitmap has built the managed bitmap.
			DeleteDC(dstdc);
			ReleaseDC(IntPtr.Zero, info);
			DeleteObject(hb);
			DeleteObject(hbm_copy);

			return bmpretval;
		}

		//------------------------------------------------------------------------------
		// The same copy without gdi32/user32: each pixel, laid over light grey as
		// GetHbitmap() does, takes the nearest colour of the palette CopyToBpp describes.
		//------------------------------------------------------------------------------
		private static Bitmap CopyToBppManaged(Bitmap b, int bpp, Color color)
		{
			Bitmap ret = new Bitmap(b.Width, b.Height, bpp == 1 ? PixelFormat.Format1bppIndexed : PixelFormat.Format8bppIndexed);
			ColorPalette pal = ret.Palette;
			for (int k = 0; k < pal.Entries.Length; k++)
			{
				// Same palette as the native path: the colour and then white for 1 bpp, a grey
				// ramp k,k,k for 8 bpp.
				uint col = bpp == 1 ? (k == 0 ? MAKERGB(color.R, color.G, color.B) : MAKERGB(255,255,255)) : MAKERGB(k,k,k);
				// Unpacks MAKERGB, where red sits in bits 16-23 and blue in the low byte.
				pal.Entries[k] = Color.FromArgb((int) (col >> 16) & 255, (int) (col >> 8) & 255, (int) col & 255);
			}
			ret.Palette = pal;

			BitmapData data = ret.LockBits(new Rectangle(0,0,ret.Width,ret.Height),ImageLockMode.WriteOnly,ret.PixelFormat);
			byte[] bits = new byte[data.Stride * ret.Height];
			Color back = Color.LightGray;
			for (int y = 0; y < ret.Height; y++)
			{
				for (int x = 0; x < ret.Width; x++)
				{
					Color c = b.GetPixel(x, y);
					// Blends over light grey (211) by alpha: black at A=128 gives (0*128 +
					// 211*127)/255 = 105.
					int r = (c.R * c.A + back.R * (255 - c.A)) / 255;
					int g = (c.G * c.A + back.G * (255 - c.A)) / 255;
					int bl = (c.B * c.A + back.B * (255 - c.A)) / 255;
					int best = 0, bestDist = int.MaxValue;
					for (int k = 0; k < pal.Entries.Length; k++)
					{
						Color e = pal.Entries[k];
						// Nearest colour by squared RGB distance; on a tie the lower index is
						// kept.
						int dist = (e.R - r) * (e.R - r) + (e.G - g) * (e.G - g) + (e.B - bl) * (e.B - bl);
						if (dist < bestDist) { best = k; bestDist = dist; }
					}
					if (bpp == 8)
						bits[y * data.Stride + x] = (byte) best;
					else if (best == 1)
						bits[y * data.Stride + x / 8] |= (byte) (0x80 >> (x % 8));
				}
			}
			// Copies the whole buffer, including the padding at the end of each row.
			Marshal.Copy(bits, 0, data.Scan0, bits.Length);
			ret.UnlockBits(data);
			return ret;
		}
		#endregion

		/// <summary>
		/// Draws straight onto the screen DC from GetDC(IntPtr.Zero), at screen coordinates x, y.
		/// </summary>
		public static void SplashImage(Bitmap b, int x, int y)
		{
			IntPtr hb = b.GetHbitmap();
			IntPtr info = GetDC(IntPtr.Zero);
			IntPtr dstdc = CreateCompatibleDC(info);
			SelectObject(dstdc, hb);
			BitBlt(info, x, y, b.Width, b.Height, dstdc, 0, 0, SRCCOPY);
			DeleteDC(dstdc);
			ReleaseDC(IntPtr.Zero, info);
			DeleteObject(hb);			
		}

		private static uint MAKERGB(int r, int g, int b)
		{
			// Packs 0x00RRGGBB with blue in the low byte, the RGBQUAD order: (255,128,0) gives
			// 0xFF8000.
			return (uint) ((b & 255) | ((g & 255) << 8) | ((r & 255) << 16));
		}
	}

}
