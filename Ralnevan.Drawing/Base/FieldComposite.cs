#region FILE_INFO
//===========================================================================
// Description:
// Designer-capable Label Software.
//===========================================================================
// $NoKeywords: $
//===========================================================================
#endregion

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Collections.Generic;

using Ralnevan.Drawing.Fonts;

namespace Ralnevan.Drawing.Base
{
	#region IField

	/// <summary>
	/// Summary description for IField.
	/// </summary>
	///
	/// <remarks>
	/// The FieldComposite implements a dynamic dispatcher:  operations are applied to "all" IFields.  See remarks on
    /// the FieldComposite for more details.
	/// </remarks>
	public class FieldComposite : IField, IEnumerable<IField>
	{
		#region Composite Methods (39)

		#region Composite Constructors (7)

		public FieldComposite()
		{
			// empty
		}

		public FieldComposite(IField field)
		{
			this.Add(field);
		}

		public FieldComposite(List<IField> fieldList )
		{
			foreach (IField field in fieldList)
				this.Add (field);
		}

		#endregion

		#region Composite List Operations (7)

		public void Add(IField field)
		{
			// Duplicates are ignored, and the first field added becomes the primary field.
			if (_fieldList.Contains(field))
				return;

			_fieldList.Add(field);
			field.PropertyChanged += new PropertyChangedEventHandler(field_PropertyChanged);
			if (_fieldList.Count == 1)
			{
				_primaryField = _fieldList[0];
			}
		}

		public void Remove(IField field)
		{
			if (!_fieldList.Contains(field))
				return;

			_fieldList.Remove(field);
			field.PropertyChanged -= new PropertyChangedEventHandler(field_PropertyChanged);
			if (_fieldList.Count == 0)
			{
				_primaryField = null;
			}
			else if (_primaryField == field)
			{
			   // When the primary field leaves, the first remaining field takes its place.
			   _primaryField = _fieldList[0];
			}
		}

		public void Clear()
		{
		   foreach (IField field in _fieldList)
				field.PropertyChanged -= new PropertyChangedEventHandler(field_PropertyChanged);

		   _fieldList.Clear();
		   _primaryField = null;
		}

		/// <summary>
		/// Dynamic-dispatch-based property read.  Returns the property value of all contained IFields resolved to null,if
		/// not all fields agree, or otherwise the common result.
		/// </summary>
		/// <remarks>
		/// Not a member of IFields, but supporting a Dynamic programming style for IFieldComposite collections.
		/// </remarks>
		/// <param name="propertyName">The name of the property to apply</param>
		/// <returns>The equivalent property value or null if none or not single-valued.</returns>
		public object GetValue(string propertyName)
		{
			object answer = null;
			bool gotAnswer = true;

			foreach (IField field in _fieldList)
			{
				// Without an IsRelevantField filter every field takes part. SetValue below does
				// not consult this filter.
				if (IsRelevantField != null ? IsRelevantField(field) : true)
				{
					object candidate = field;
					// Dotted paths are walked one segment at a time. "Source.FormatterType" reads
					// the field's Source, then that object's FormatterType.
					foreach(string property in propertyName.Split('.'))
					{
						PropertyInfo info = candidate.GetType().GetProperty(property);

						// A missing, write-only or non-browsable segment on any relevant field
						// ends the whole read with null, so properties hidden from the property
						// grid never show a shared value.
						if (info == null || !info.CanRead || !TypeDescriptor.GetProperties(candidate)[property].IsBrowsable)
						{
							gotAnswer = false;
							break;
						}

						candidate = info.GetValue(candidate,null);
					}

					if (!gotAnswer)
					{
						answer = null;
						break;
					}

					// Values are compared through ToString, so fields agree when their values
					// print the same. The first disagreement sets the answer to String.Empty, and
					// it stays String.Empty for the rest of the loop. Directions 90 and 90 give
					// 90; 90 and 0 give String.Empty.
					if (answer != null && (candidate == null || answer.ToString() != candidate.ToString()))
					{
						answer = String.Empty;		// we could also do null
					}
					else
					{
						answer = candidate;
					}
				}
			}

			return (answer);
		}

		/// <summary>
		/// Dynamic-dispatch-based property setting.  Will set the property value of all contained IFields.  ETW.
		/// </summary>
		/// <remarks>
		/// Not a member of IFields, but supporting a Dynamic programming style for IFieldComposite collections.
		/// </remarks>
		/// <param name="propertyName">The name of the property to apply</param>
		/// <param name="value">The property value to set on all the IFields</param>
		public void SetValue(string propertyName, object value)
		{
			foreach (IField field in _fieldList)
			{
				object candidate = field;
				PropertyInfo property = null;
				foreach(string propertyString in propertyName.Split('.'))
				{
					if(property !=null)
						candidate= property.GetValue(candidate, null);

					// After the loop, property is the last segment's PropertyInfo and candidate is
					// the object that owns it. An intermediate value is read only when a further
					// segment follows.
					property = candidate.GetType().GetProperty(propertyString);
					if (property == null || !property.CanRead)
					{
						property = null;
						break;
					}
				}
				if (property != null && property.CanWrite)
				{
					object oldValue = null;
					string mementoName = propertyName;
					// These properties are undone through another property. Setting SourceType
					// replaces the Source, HPos and VPos move Location, and a Line's deltas live
					// in Delta, so the memento keeps that whole older value under that name.
					if (propertyName == "SourceType" && field is SourceFieldBase)
					{
						oldValue = (field as SourceFieldBase).Source;
						mementoName = "Source";
					}
					else if (propertyName == "Source.FormatterType" && field is SourceFieldBase)
					{
						oldValue = (field as SourceFieldBase).Source.Formatter;
						mementoName = "Source.Formatter";
					}
					else if (propertyName == "HPos" || propertyName == "VPos")
					{
						oldValue = field.Location;
						mementoName = "Location";
					}
					else if ((propertyName == "VerticalDelta" || propertyName == "HorizonDelta") && field is Fields.Line)
					{
						oldValue = (field as Fields.Line).Delta;
						mementoName = "Delta";
					}
					else
					{
						oldValue = property.GetValue(candidate, null);
					}
					// The memento has to exist before the setter runs, because
					// field_PropertyChanged records a change only for a property name and field
					// already in the store.
					AddPropertyMemento(field, mementoName, oldValue);
					property.SetValue(candidate, value, null);
				}
			}

			OnPropertyChanged();
		}

		#endregion

		#region IFieldComposite properties

		public void SetFont(string fontName, float size, int horMag, int vertMag)
		{
			TypeConverter converter = new FontConverter();

			FontBase newFont = null;
			// With a null fontName every field keeps its font name and only size or magnification
			// is applied.
			if (fontName != null)
				newFont = (FontBase) converter.ConvertFromString(fontName);

			foreach (IField field in _fieldList)
			{
				FontBase oldFont = null;
				PropertyInfo fontProperty = field.GetType().GetProperty("Font");
				if (fontProperty != null)
					oldFont = fontProperty.GetValue(field, null) as FontBase;

				if (oldFont != null)
				{
					if (newFont != null && oldFont.Name != newFont.Name)
					{
						if(newFont is FontScaleable)
						{
							// A size or magnification of zero or less means keep the old value,
							// but only when the old font is of the same kind.
							if (size > 0)
								((FontScaleable)newFont).Size = size;
							else if ( oldFont is FontScaleable)
								((FontScaleable)newFont).Size = ((FontScaleable)oldFont).Size;
						}
						else if(newFont is FontBitmap)
						{
							if (horMag > 0)
								((FontBitmap)newFont).HorizontalMag = horMag;
							else if ( oldFont is FontBitmap)
								((FontBitmap)newFont).HorizontalMag = ((FontBitmap)oldFont).HorizontalMag;

							if (vertMag > 0)
								((FontBitmap)newFont).VerticalMag = vertMag;
							else if ( oldFont is FontBitmap)
								((FontBitmap)newFont).VerticalMag = ((FontBitmap)oldFont).VerticalMag;
						}
						AddPropertyMemento(field, "Font", oldFont);
						fontProperty.SetValue(field, newFont, null);
						// A fresh instance is built for the next field, so no two fields share one
						// mutable font object.
						newFont = (FontBase) converter.ConvertFromString(fontName);
					}
					else if ( oldFont is FontScaleable)
					{
						// The same font is changed in place, so the memento holds a copy taken
						// before the change. It is recorded even when the size stays the same.
						AddPropertyMemento(field, "Font", new FontScaleable(oldFont.Name, ((FontScaleable)oldFont).Size));
						if (size > 0 && ((FontScaleable)oldFont).Size != size)
							((FontScaleable)oldFont).Size = size;
					}
					else if ( oldFont is FontBitmap)
					{
						// This constructor takes the vertical magnification before the horizontal
						// one.
						AddPropertyMemento(field, "Font", new FontBitmap(oldFont.Name, ((FontBitmap)oldFont).VerticalMag, ((FontBitmap)oldFont).HorizontalMag));
						if (horMag > 0 && ((FontBitmap)oldFont).HorizontalMag != horMag)
							((FontBitmap)oldFont).HorizontalMag = horMag;
						if (vertMag > 0 && ((FontBitmap)oldFont).VerticalMag != vertMag)
							((FontBitmap)oldFont).VerticalMag = vertMag;
					}
				}
			}

			OnPropertyChanged();
		}

		#endregion IFieldComposite properties
		#region IField properties

		public string Name
		{
			get
			{
				if (_fieldList.Count > 1 || _primaryField == null)
					return null;

				return _primaryField.Name;
			}
			set
			{
				// Name can be read or written only with exactly one field. An empty composite also
				// throws here.
				if (_fieldList.Count > 1 || _primaryField == null)
					throw new ApplicationException("Attempted to set the same name for more than one field. (Field names must be unique.)");
				_primaryField.Name = value;

				OnPropertyChanged();
			}
		}

		public Point Location
		{
			get
			{
				if (_primaryField == null)
					return Point.Empty;

				Point answer = _primaryField.Location;
				foreach (IField field in _fieldList)
				{
					// Point.Empty stands for "fields differ", so it cannot be told apart from
					// fields that all sit at the origin.
					if (!answer.Equals(field.Location))
						return Point.Empty;
				}

				return answer;
			}
			set
			{
				foreach (IField field in _fieldList)
					field.Location = value;

				OnPropertyChanged();
			}
		}

		public Size Size
		{
			get
			{
				if (_primaryField == null)
					return Size.Empty;

				Size answer = _primaryField.Size;
				foreach (IField field in _fieldList)
				{
					if (!answer.Equals(field.Size))
						return Size.Empty;
				}

				return answer;
			}
		}

		public enumAnchorStyles AnchorStyle
		{
			get
			{
				if (_primaryField == null)
					return enumAnchorStyles.None;

				enumAnchorStyles answer = _primaryField.AnchorStyle;
				foreach (IField field in _fieldList)
				{
					if (!answer.Equals(field.AnchorStyle))
						return enumAnchorStyles.None;
				}

				return answer;
			}
			set
			{
				foreach (IField field in _fieldList)
					field.AnchorStyle = value;

				OnPropertyChanged();
			}
		}

		public float Direction
		{
			get
			{
				if (_primaryField == null)
					return float.NaN;

				float answer = _primaryField.Direction;
				foreach (IField field in _fieldList)
				{
					// NaN marks both "mixed" and "empty". NaN never compares equal, so test for it
					// with float.IsNaN.
					if (answer != field.Direction)
						return float.NaN;
				}

				return answer;
			}
			set
			{
				foreach (IField field in _fieldList)
					field.Direction = value;

				OnPropertyChanged();
			}
		}

		public bool Visible
		{
			get
			{
				if (PrimaryField == null)
					return true;

				// Mixed or empty visibility reads as true.
				bool answer = _primaryField.Visible;
				foreach (IField field in _fieldList)
				{
					if (answer != field.Visible)
						return true;
				}

				return answer;
			}
			set
			{
				foreach (IField field in _fieldList)
					field.Visible = value;

				OnPropertyChanged();
			}
		}

		public bool Locked
		{
			get
			{
				if (_primaryField == null)
					return false;

				// Mixed or empty lock state reads as false.
				bool answer = _primaryField.Locked;
				foreach (IField field in _fieldList)
				{
					if (answer != field.Locked)
						return false;
				}

				return answer;
			}
			set
			{
				foreach (IField field in _fieldList)
				{
					// Each field's previous lock state is kept, so the change can be reported with
					// its old value.
					AddPropertyMemento(field,"Locked", field.Locked);
					field.Locked = value;
				}

				OnPropertyChanged();
			}
		}

		public Rectangle BoundingRect
		{
			get
			{
				// there should always be at least one field in composite.
				// Assertion: should check for list-only one but still might be null
				if(_primaryField == null)
					return Rectangle.Empty;

				// Start from the primary field's rectangle. Starting from Rectangle.Empty would
				// stretch the union to include the origin.
				Rectangle answer = _primaryField.BoundingRect;
				foreach (IField field in _fieldList)
				{
					answer = Rectangle.Union(answer,field.BoundingRect);
				}
				return answer;
			}
		}

		public Region BoundingRegion
		{
			get
			{
				Region result = new Region(Rectangle.Empty);
				foreach(IField field in _fieldList)
				{
					result.Union(field.BoundingRegion);
				}

				return result;
			}
		}

		public bool IsSelected
		{
			get
			{
				// With no fields this reads true.
				foreach (IField field in _fieldList)
				{
					if (!field.IsSelected)
						return (false);
				}
				return (true);
			}
			set
			{
				foreach (IField field in _fieldList)
				{
					field.IsSelected = value;
				}
				OnPropertyChanged();
			}
		}

		public bool IsDirty
		{
			get
			{
				foreach (IField field in _fieldList)
				{
					if (field.IsDirty)
						return (true);
				}
				return (false);
			}
		}

		public Point MouseOffset { get; set; }

		public bool IsDragged
		{
			get
			{
				foreach (IField field in _fieldList)
				{
					if (!field.IsDragged)
						return (false);
				}
				return (true);
			}
			set
			{
				foreach (IField field in _fieldList)
				{
					// Location is captured when the drag starts, and the change is announced only
					// when the drag ends, so a whole drag becomes one change.
					if (value)
						AddPropertyMemento(field,"Location", field.Location);
					field.IsDragged = value;
				}

				if (!value)
					OnPropertyChanged();
			}

		}

		public bool IsSized
		{
			get
			{
				foreach (IField field in _fieldList)
				{
					if (!field.IsSized)
						return (false);
				}
				return (true);
			}
			set
			{
				foreach (IField field in _fieldList)
				{
					if (value)
					{
						// A Line is sized through its Delta rather than its Size. Location is kept
						// as well, since a left or top handle also moves the field.
						if (field is Fields.Line)
							AddPropertyMemento(field,"Delta", (field as Fields.Line).Delta);
						else
							AddPropertyMemento(field,"Size", field.Size);
						AddPropertyMemento(field,"Location", field.Location);
					}
					field.IsSized = value;
				}

				if (!value)
					OnPropertyChanged();
			}
		}

		public bool IsRotated
		{
			get
			{
				foreach (IField field in _fieldList)
				{
					if (!field.IsRotated)
						return (false);
				}
				return (true);
			}
			set
			{
				foreach (IField field in _fieldList)
				{
					// The direction is captured when rotation starts and announced only when it
					// ends.
					if (value)
						AddPropertyMemento(field,"Direction", field.Direction);
					field.IsRotated = value;
				}

				if (!value)
					OnPropertyChanged();
			}
		}

		#endregion IField properties
		#region IField methods


		public string WriteXml()
		{
			// XML writing not yet able to be supported.
			return (null);
		}

		public void ReadXml(string xml)
		{
			// XML reading not yet able to be supported.
		}

		public void Draw(Graphics dc, float zoom)
		{
			foreach (IField field in _fieldList)
			{
				field.Draw(dc, zoom);
			}
		}

		public bool HitTest(Point point)
		{
			foreach (IField field in _fieldList)
			{
				if(field.HitTest(point))
					return(true);
			}

			return (false);
		}

		public bool HitTest(Point point, out IField hitField)
		{
			hitField = null;

			// returns the field we hit in within the list which also has the lowest area
			// (given that the position of fields can overlap)
			int minAreaHit = int.MaxValue;
			foreach (IField field in _fieldList)
			{
				if(field.HitTest(point))
				{
					Size fieldSize = field.Size;
					// Among overlapping hits the smallest area wins. A 5x5 field (25) beats a
					// 10x20 field (200) under the same point. On equal areas the earlier field in
					// the list is kept.
					int thisArea = Convert.ToInt32(fieldSize.Width * field.Size.Height);
					if( thisArea < minAreaHit)
					{
						hitField = field;
						minAreaHit = thisArea;
					}
				}
			}

			if (hitField == null)
				return (false);

			return(true);
		}

		public enumHandleID HitTestSizingEars(Point point)
		{
			return enumHandleID.Empty;
		}
		public enumHandleID HitTestSizingEars(Point point, out IField hitField)
		{
			hitField = null;
			return enumHandleID.Empty;
		}
		public enumHandleID HitTestRotateEars(Point point)
		{
			return enumHandleID.Empty;
		}
		public enumHandleID HitTestRotateEars(Point point, out IField hitField)
		{
			hitField = null;
			return enumHandleID.Empty;
		}

		public Region GetInvalidRegion()
		{
			Region invalid = new Region();
			foreach (IField field in _fieldList)
			{
				invalid.Union(field.GetInvalidRegion());
			}

			return invalid;
		}

		public void Sizing(Point point, enumHandleID handle)
		{
			foreach (IField field in _fieldList)
			{
				field.Sizing(point, handle);
			}
		}

		public void Rotate(Point point, enumHandleID handle)
		{
			foreach (IField field in _fieldList)
			{
				field.Rotate(point, handle);
			}
		}

		public void ToggleSizingMode()
		{
			foreach (IField field in _fieldList)
			{
				field.ToggleSizingMode();
			}
		}

		public string GetValue()
		{
			return (null);
		}

		#endregion IField methods
		#region IField events

		/// <summary>
		/// Things subscribing to this event will be called when the set of selected
		/// objects changes
		/// </summary>
		public event EventHandler IsSelectedChanged;

		public event ResolveHandler ResolveEvent;
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion IField events

		/// <summary>
		/// Is Relevant Field delegate
		/// </summary>
		public delegate bool IsRelevantFieldDelegate(IField field);

		/// <summary>
		/// Is Relevant Field inline delegate
		/// </summary>
		public IsRelevantFieldDelegate IsRelevantField { get; set; }

		/// <summary>
		/// Store the fields in the list.
		/// </summary>
		private List<IField> _fieldList = new List<IField>();

		/// <summary>
		/// Primary partner
		/// </summary>
		private IField _primaryField;

		/// <summary>
		/// Stores property mementos for each changed property.
		/// </summary>
		private Dictionary<string, Dictionary<IField, PropertyMemento>> _propertyMementoStore = new Dictionary<string, Dictionary<IField, PropertyMemento>>();

        /// <summary>
        /// Stores changed properties.
        /// </summary>
        private Dictionary<string, List<PropertyMemento>> _changedProperties = new Dictionary<string, List<PropertyMemento>>();

		/// <summary>
		/// Allows the user to switch the representative field of the composite from the
        /// first added member.  (The help text for this property will show the current
        /// set as reapplied whenever it's set.  A caveat here, be ware of who's objects are added
        /// to the composite since their properties are also adopted!!!
		/// </summary>
		public IField PrimaryField
		{
			get { return (_primaryField); }
			set
			{
				// Values not in the list, including null, are ignored.
				if (_fieldList.Contains(value))
				_primaryField = value;
			}
		}

		public int Length
		{
			get { return (_fieldList.Count); }
		}

		/// <summary>
		/// Generically recreates propertySet objects when they are changed by controls bound to this composite.
		/// </summary>
		/// <param name="field"></param>
		/// <param name="propertyName"></param>
		/// <param name="oldValue"></param>
		private void AddPropertyMemento(IField field, string propertyName, object oldValue)
		{
			// Mementos are keyed by the first path segment, so "Source.Formatter" is filed under
			// "Source". It is reported only when the field raises PropertyChanged for "Source". A
			// later call for the same field and key overwrites the earlier memento.
			string property = propertyName.Split('.')[0];
			if (!this._propertyMementoStore.ContainsKey(property))
				this._propertyMementoStore[property] = new Dictionary<IField, PropertyMemento>();
			this._propertyMementoStore[property][field] = new PropertyMemento(field, propertyName, oldValue);
		}

        /// <summary>
        /// Notifies listeners when the composite property changes.
        /// </summary>
        protected void OnPropertyChanged()
        {
            // Determine if there are any interesting listeners            
            if (PropertyChanged == null)
                return;

            // Fire event for each changed property
            foreach (KeyValuePair<string, List<PropertyMemento>> kv in _changedProperties)
            {
                // Only properties that a field actually reported as changed are fired. Each gets
                // one event carrying every memento collected for it.
                PropertyChanged(this, new CompositePropertyChangedEventArgs(kv.Key, kv.Value));
            }

            // Reset store
            _propertyMementoStore.Clear();
            _changedProperties.Clear();
        }

		void field_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Determine if the sender is a field
			IField field = sender as IField;
			if (field == null)
				return;

			// Determined if we're interested in this property
			if (!_propertyMementoStore.ContainsKey(e.PropertyName))
				return;

			if(!_propertyMementoStore[e.PropertyName].ContainsKey(field))
				return;

            // Add memento
            if (!_changedProperties.ContainsKey(e.PropertyName))
                _changedProperties[e.PropertyName] = new List<PropertyMemento>();
            _changedProperties[e.PropertyName].Add(_propertyMementoStore[e.PropertyName][field]);
            // a left or top handle moves a sized field too: its location is undone with its size
            if (e.PropertyName != "Location" && _propertyMementoStore.ContainsKey("Location") && _propertyMementoStore["Location"].ContainsKey(field))
                _changedProperties[e.PropertyName].Add(_propertyMementoStore["Location"][field]);
		}

        #region Nested Types (1)

        public class CompositePropertyChangedEventArgs : PropertyChangedEventArgs
        {
            public List<PropertyMemento> ChangedProperties { get; private set; }

            public CompositePropertyChangedEventArgs(string propertyName, List<PropertyMemento> changedProperties)
                : base(propertyName)
            {
                // The list is copied because the composite clears its own lists right after
                // firing.
                ChangedProperties = new List<PropertyMemento>(changedProperties);
            }
        }

        #endregion
        #region IEnumerable<IField> Members

        IEnumerator<IField> IEnumerable<IField>.GetEnumerator()
        {
            return _fieldList.GetEnumerator();
        }

        /// <summary>
        /// Enumerable access implementation for interface IFieldComposite.
        /// </summary>
        /// <returns>Enumerator over the list processed as a series of collected IFields.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _fieldList.GetEnumerator();
        }

		#endregion

	}

	#endregion

	#endregion // Composite Methods
}
