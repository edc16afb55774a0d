/*
 * Holds the outcome of a render: an exception or a bitmap stream, plus placement and offset values
 * that stay -1 unless they are passed in.
 */
using System;
using System.IO;

namespace Ralnevan.Scripting.Shared.Rendering
{
	public class RenderResult
	{
		/// <summary>
		/// An error result has no stream, and every geometry field is set to -1.
		/// </summary>
		public RenderResult(Exception exc)
		{
			RenderException = exc;
			BitmapStream = null;
			Left = -1;
			Top = -1;
			Width = -1;
			Height = -1;
			XOffset = -1;
			YOffset = -1;
		}

		/// <summary>
		/// A result with only a stream, where -1 marks the geometry as unknown.
		/// </summary>
		public RenderResult(MemoryStream s)
		{
			BitmapStream = s;
			Left = -1;
			Top = -1;
			Width = -1;
			Height = -1;
			XOffset = -1;
			YOffset = -1;
			RenderException = null;
		}

		public RenderResult(MemoryStream s, int left, int top, int width, int height, int xOffset, int yOffset)
		{
			BitmapStream = s;
			Left = left;
			Top = top;
			Width = width;
			Height = height;
			XOffset = xOffset;
			YOffset = yOffset;
			RenderException = null;
		}

		/// <summary>
		/// Each get builds a new instance with a null stream and all geometry zero, not the -1 used
		/// by the other constructors.
		/// </summary>
		public static RenderResult Empty
		{
			get { return new RenderResult(null, 0, 0, 0, 0, 0, 0); }
		}

		public int Left;
		public int Top;
		public int Width;
		public int Height;
		public int XOffset;
		public int YOffset;

		public MemoryStream BitmapStream;
		/// <summary>
		/// No constructor sets this field, so it stays null until it is assigned.
		/// </summary>
		public object Bitmap;
		public Exception RenderException;
	}
}
