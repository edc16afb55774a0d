/*
 * Describes a bitmap font by its name plus vertical and horizontal magnification, each capped at
 * 12, and notifies the base class when either one changes.
 */
using System.ComponentModel;

namespace Ralnevan.Drawing.Fonts
{
	public class FontBitmap : FontBase
	{
		/// <summary>
		/// Applies the same cap as the setters without raising a change notification; no lower
		/// bound is enforced, so zero or negatives pass through.
		/// </summary>
		public FontBitmap(string name, int verticalMag, int horizontalMag) : base(name)
		{
			if (verticalMag > MAX_SIZE)
				verticalMag = MAX_SIZE;
			if (horizontalMag > MAX_SIZE)
				horizontalMag = MAX_SIZE;
			_verticalMag = verticalMag;
			_horizontalMag = horizontalMag;
		}
		
		private const int MAX_SIZE = 12;
		
		private int _verticalMag = 1;
		
		[DisplayName("Vertical mag.")]
		public int VerticalMag
		{
			get { return _verticalMag; }
			set
			{
				if (value > MAX_SIZE)
					value = MAX_SIZE;
				// Notifies only on a real change after capping, so setting 15 when already 12
				// raises nothing.
				if (_verticalMag != value)
				{
					_verticalMag = value;
					PropertyHasChanged();
				}
			}
		}
		
		private int _horizontalMag = 1;
		
		[DisplayName("Horizontal mag.")]
		public int HorizontalMag
		{
			get { return _horizontalMag; }
			set
			{
				if (value > MAX_SIZE)
					value = MAX_SIZE;
				if (_horizontalMag != value)
				{
					_horizontalMag = value;
					PropertyHasChanged();
				}
			}
		}
		
		public override string ToString()
		{
			// Serialises as name;vertical;horizontal, so a font named A at 2 and 3 gives A;2;3.
			return string.Format("{0};{1};{2}", Name, VerticalMag, HorizontalMag);
		}
	}
}
