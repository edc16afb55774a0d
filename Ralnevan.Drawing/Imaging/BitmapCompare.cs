namespace Ralnevan.Drawing.Imaging
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Imaging;

	/// <summary>
	/// Compares two bitmaps and creates a graphical difference of them.
	/// </summary>
	public class BitmapCompare
	{
		#region Variables

		// Bitmaps to compare
		private Bitmap _bitmap1;
		private Bitmap _bitmap2;

		// colors used during graphical compare
		private Color _bitmap1Color = Color.Red;
		private Color _bitmap2Color = Color.Blue;
		private Color _bitmapBothColor = Color.LightGray;
		private Color _bitmapBackgroundColor = Color.WhiteSmoke;

		/// <summary>
		/// CompareOk means equal hashes, PixelMismatch means same size but different content, and
		/// SizeMismatch means the sizes differ and no hashing is done.
		/// </summary>
		public enum CompareResult
		{
			CompareOk,
			PixelMismatch,
			SizeMismatch
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Create a new instance of a bitmap comparing
		/// </summary>
		/// <param name="bitmap1">Bitmap with known content</param>
		/// <param name="bitmap2">Bitmap to compare with bitmap1</param>
		public BitmapCompare(Bitmap bitmap1, Bitmap bitmap2)
		{
			_bitmap1 = bitmap1;
			_bitmap2 = bitmap2;
		}

		#endregion

		#region Properties

		/// <summary>
		/// First bitmap to compare (see Compare())
		/// </summary>
		public Bitmap Bitmap1
		{
			get { return _bitmap1; }
			set { _bitmap1 = value; }
		}

		/// <summary>
		/// Second bitmap to compare (see Compare())
		/// </summary>
		public Bitmap Bitmap2
		{
			get { return _bitmap2; }
			set { _bitmap2 = value; }
		}
	
		/// <summary>
		/// Color of a pixel only in bitmap1 in a graphical compare
		/// </summary>
		[Browsable(true)]
		public Color Bitmap1Color1
		{
			get { return _bitmap1Color; }
			set { _bitmap1Color = value; }
		}

		/// <summary>
		/// Color of a pixel only in bitmap2 in a graphical compare
		/// </summary>
		[Browsable(true)]
		public Color Bitmap2Color1
		{
			get { return _bitmap2Color; }
			set { _bitmap2Color = value; }
		}

		/// <summary>
		/// Color of a pixel in both bitmaps in a graphical compare
		/// </summary>
		[Browsable(true)]
		public Color BitmapBothColor1
		{
			get { return _bitmapBothColor; }
			set { _bitmapBothColor = value; }
		}
	
		/// <summary>
		/// Background color for a graphical compare
		/// </summary>
		[Browsable(true)]
		public Color BitmapBackgroundColor
		{
			get { return _bitmapBackgroundColor; }
			set { _bitmapBackgroundColor = value; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Compare two bitmaps using a hash code to identify the differnces
		/// </summary>
		public CompareResult Compare()
		{
			return Compare(_bitmap1,_bitmap2,false);
		}


		/// <summary>
		/// Compare two bitmaps using a hash code to identify the differnces
		/// </summary>
		/// <param name="trimBitmaps">Crop both bitmaps tight before comparing</param>
		public CompareResult Compare(bool trimBitmaps)
		{
			return Compare(_bitmap1,_bitmap2,trimBitmaps);
		}

		/// <summary>
		/// Compare two bitmaps using a hash code to identify the differnces
		/// </summary>
		/// <param name="b1">First bitmap to compare</param>
		/// <param name="b2">Second bitmap to compare</param>
		/// <param name="trimBitmaps">Crop both bitmaps tight before comparing</param>
		private CompareResult Compare(Bitmap b1, Bitmap b2, bool trimBitmaps)
		{
			Bitmap bitmap1 = b1;
			Bitmap bitmap2 = b2;

			// CropTight converts a bitmap that is not 1 bpp to 1 bpp first, so a trimmed compare
			// sees only monochrome content and colour-only differences can disappear. The
			// originals are not modified.
			if (trimBitmaps)
			{
				bitmap1 = BitmapUtil.CropTight(b1);
				bitmap2 = BitmapUtil.CropTight(b2);
			}
			// Default the result
			CompareResult result = CompareResult.CompareOk;

			// Test to make sure that we are really comparing the same size bitmaps
			if (bitmap1.Size != bitmap2.Size)
			{
				result = CompareResult.SizeMismatch;
			}
			else
			{
				// The hash covers the whole byte output of ImageConverter, so any difference in
				// that output gives PixelMismatch, with no location.
				ImageConverter converter = new ImageConverter();

				byte[] bitmapBytes1 = new Byte[1];
				bitmapBytes1 = (byte[])converter.ConvertTo(bitmap1, bitmapBytes1.GetType());
				byte[] bitmapBytes2 = new Byte[1];
				bitmapBytes2 = (byte[])converter.ConvertTo(bitmap2, bitmapBytes2.GetType());

				System.Security.Cryptography.SHA256Managed sha = new System.Security.Cryptography.SHA256Managed();
				byte[] hash1 = sha.ComputeHash(bitmapBytes1);
				byte[] hash2 = sha.ComputeHash(bitmapBytes2);

				// loop and compare all bytes, stop on error
				for (int i=0; i<hash1.Length && i<hash2.Length && result == CompareResult.CompareOk; i++)
				{
					// SHA-256 hashes always have the same length, so the length bounds only guard
					// the indexing. The loop stops at the first differing byte because the
					// condition checks the result.
					if (hash1[i] != hash2[i])
						result = CompareResult.PixelMismatch;
				}
			}
			return result;
		}

		/// <summary>
		/// Create a graphical difference
		/// </summary>
		/// <returns>Graphical difference</returns>
		public Bitmap GraphicalCompare()
		{
			// The sizes may differ, but the pixel formats must match; otherwise
			// ApplicationException is thrown.
			if (this._bitmap1.PixelFormat.CompareTo(_bitmap2.PixelFormat) == 0)
			{
				//Size the images to the greater width and height
				//this helps when the images are different dimensions
				int imgWidth =_bitmap1.Width; 
				// The output takes the larger width and the larger height: 100x50 and 80x70 give
				// 100x70.
				if ( _bitmap2.Width > imgWidth ) 
					imgWidth = _bitmap2.Width;
          
				int imgHeight = _bitmap1.Height; 
				if ( _bitmap2.Height > imgHeight ) 
					imgHeight = _bitmap2.Height;

				
				// Try to set the DPI of the 2nd image to the first to
				// ensure that the images are identical
				_bitmap2.SetResolution(_bitmap1.HorizontalResolution, _bitmap1.VerticalResolution);

				//Create an empty 24 bit per pixel bitmap to hold the final compare image. Colors indicate
				//placement on the first image, the second image and for places where both images have data
				Bitmap bitmap3 = new Bitmap(imgWidth, imgHeight, PixelFormat.Format24bppRgb);
				// The output uses bitmap1's DPI. The preceding call also changes _bitmap2's
				// resolution in place, which the caller will see.
				bitmap3.SetResolution(_bitmap1.HorizontalResolution, _bitmap1.VerticalResolution);
			
				Graphics g = null;
				// Make the final image white
				g = Graphics.FromImage(bitmap3);
				g.Clear(Color.White);
				g.Dispose();

				
				//Create a bitmap that is the same size as the largest image with the first image in it.
				Bitmap bmpLeft = new Bitmap(imgWidth, imgHeight, PixelFormat.Format24bppRgb);
				
				g = Graphics.FromImage(bmpLeft);
				g.Clear(Color.White);
				// Redrawing both inputs onto white 24 bpp canvases of the same size gives them the
				// same layout for the pointer loop. Any area outside the smaller image stays white
				// and so counts as empty.
				g.DrawImage(_bitmap1, 0, 0);
				g.Dispose();

				//Create a bitmap that is the same size as the largest image with the second image in it.
				Bitmap bmpRight = new Bitmap(imgWidth, imgHeight, PixelFormat.Format24bppRgb);

				g = Graphics.FromImage(bmpRight);
				g.Clear(Color.White);
				g.DrawImage(_bitmap2, 0, 0);
				g.Dispose();
			
				//Lock the first compare image in memory and get its metrics
				BitmapData bitmapData1 = bmpLeft.LockBits(new Rectangle(0, 0,
					bmpLeft.Width, bmpLeft.Height),
					ImageLockMode.ReadOnly,
					bmpLeft.PixelFormat);

				//Lock the second compare image in memory and get its metrics
				BitmapData bitmapData2 = bmpRight.LockBits(new Rectangle(0, 0,
					bmpRight.Width, bmpRight.Height),
					ImageLockMode.ReadOnly,
					bmpRight.PixelFormat);

				//Lock the empty image in memory and get its metrics
				BitmapData bitmapData3 = bitmap3.LockBits(new Rectangle(0, 0,
					bitmap3.Width, bitmap3.Height),
					ImageLockMode.ReadWrite,
					bitmap3.PixelFormat);

				// Pointer access requires the assembly to be built with unsafe code allowed.
				unsafe 
				{
					// This unsafe code runs much faster than the old GDI+ GetPixel and SetPixel methods.

					// Keep track of the offset into the bitmap so getting and setting the pixels in easier.
					long offset1 = 0;
					long offset2 = 0;
					long offset3 = 0;

					// Find the number of bits in a pixel.
					int bmpLeftBitsPerPixel = BitmapUtil.PixelDepth(bmpLeft.PixelFormat);
					int bitmap3BitsPerPixel = BitmapUtil.PixelDepth(bitmap3.PixelFormat);

					// Create byte pointers to the first lines of the images in memory.
					byte* pb1 = (byte*)bitmapData1.Scan0;
					byte* pb2 = (byte*)bitmapData2.Scan0;
					byte* pb3 = (byte*)bitmapData3.Scan0;

					for (int y=0;y<bitmapData3.Height;y++)
					{
						for (int x=0;x<bitmapData3.Width;x++)
						{
							// Bit 0 is set when the first image has content and bit 1 for the
							// second, so 3 means both. A pixel counts as content unless all three
							// bytes are 255: (255,255,254) counts.
							int pixelResult = 0;
							// a pixel is there where it is not white (3 bytes a pixel)
							if ((x < bitmapData1.Width  && y < bitmapData1.Height) && (	*(pb1+offset1) & *(pb1+offset1+1) & *(pb1+offset1+2)) != 255)
								pixelResult += 1;

							if ((x < bitmapData2.Width  && y < bitmapData2.Height) && (	*(pb2+offset2) & *(pb2+offset2+1) & *(pb2+offset2+2)) != 255)
								pixelResult += 2;

							// The bytes are written B, G, R to match the 24 bpp memory order.
							switch (pixelResult)		// 24 bpp is stored blue, green, red
							{
								case 0:
									// background
									*(byte*)(pb3+offset3) = this._bitmapBackgroundColor.B;
									*(byte*)(pb3+offset3+1) = this._bitmapBackgroundColor.G;
									*(byte*)(pb3+offset3+2) = this._bitmapBackgroundColor.R;
									break;
								case 	1:
									*(byte*)(pb3+offset3) = this._bitmap1Color.B;
									*(byte*)(pb3+offset3+1) = this._bitmap1Color.G;
									*(byte*)(pb3+offset3+2) = this._bitmap1Color.R;
									break;
								case 	2:
									*(byte*)(pb3+offset3) = this._bitmap2Color.B;
									*(byte*)(pb3+offset3+1) = this._bitmap2Color.G;
									*(byte*)(pb3+offset3+2) = this._bitmap2Color.R;
									break;
								case	3:
									*(byte*)(pb3+offset3) = this._bitmapBothColor.B;
									*(byte*)(pb3+offset3+1) = this._bitmapBothColor.G;
									*(byte*)(pb3+offset3+2) = this._bitmapBothColor.R;
									break;
							}
							// Compute the byte offsets from the row stride and the bytes per pixel.
							
							offset1 = y*bitmapData1.Stride + x*bmpLeftBitsPerPixel/8;
							// Stride is used rather than width*3 because rows may be padded.
							// Example: y=2, x=10, 24 bpp, stride 300 gives 2*300 + 10*24/8 = 630.
							offset2 = y*bitmapData2.Stride + x*bmpLeftBitsPerPixel/8;
							offset3 = y*bitmapData3.Stride + x*bitmap3BitsPerPixel/8;
					
						}
					}
				}
				

				//Unlock all three images
				bmpLeft.UnlockBits(bitmapData1);
				// All three bitmaps must be unlocked before bitmap3 is returned or drawn.
				bmpRight.UnlockBits(bitmapData2);
				bitmap3.UnlockBits(bitmapData3);

				//Return the comparison
				return bitmap3;
			}

			else 
				throw new ApplicationException("Pixel format differs");
		}
		#endregion
	}
}
