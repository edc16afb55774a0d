using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Fonts
{
    /// <summary>
    /// The p2t hosted font object.
    /// </summary>
	public class FontScaleable:FontBase
	{
        /// <summary>
        /// Sizes above this are silently clamped, in the constructor and the setter alike; there is
        /// no lower bound, so zero or negative sizes are kept.
        /// </summary>
        const int MAX_SIZE = 128;
        float _size = 12;

        /// <summary>
        /// Construct. 
        /// </summary>
        /// <param name="name">Font name (filename).</param>
        /// <param name="size">Font size (pt).</param>
        public FontScaleable(string name, float size) : base(name)
		{
           
            if (size > MAX_SIZE)
                size = MAX_SIZE;
			_size = size;
		}
		
        
        [DisplayName("Font filename")]
        public string Filename
		{
			get
			{
				return Name;
			}
		}

        /// <summary>
        /// Font size. Max font size is 128.
        /// </summary>
        [DisplayName("Font size")]
		public float Size
		{
			get
			{
				return _size;
			}
			set
			{
                // Clamping happens before the comparison, so setting 200 on a font already at 128
                // raises no change.
                if (value > MAX_SIZE) value = MAX_SIZE;
				if ( _size != value )
				{
					_size = value;
					PropertyHasChanged();
				}
			}
		}

        public override string ToString()
        {
            // Produces "name;size", e.g. a 12 pt font gives "<name>;12"; the size uses the current
            // culture's decimal separator.
            return String.Format("{0};{1}", this.Name, this.Size);
        }
	}
}
