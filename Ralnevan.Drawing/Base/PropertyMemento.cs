using System;
using System.Collections.Generic;

namespace Ralnevan.Drawing.Base
{
    /// <summary>
    /// Holds information needed to undo one property change.
    /// </summary>
    public class PropertyMemento
    {
        #region Public properties

        /// <summary>
        /// Owner
        /// </summary>
        public object Owner { get; private set; }

        /// <summary>
        /// Name of changed property.
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// Property value before change.
        /// </summary>
        public object OldValue { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a PropertyMemento by passing the owner of the property changed and the previous (old) value of the property.
        /// </summary>
        /// <param name="owner">The owner/instance of the property that has just changed.</param>
        /// <param name="oldValue">The value of the property that just has been changed.</param>
        public PropertyMemento(object owner, string propertyName, object oldValue)
        {
            // Only the reference is kept, so the memento points at the same instance whose
            // property changed.
            this.Owner = owner;
            this.PropertyName = propertyName;
            // A value-type old value is boxed here, which freezes it. A reference-type old value
            // is shared, so later changes to that object show through.
            this.OldValue = oldValue;
        }
        #endregion


    }

    /// <summary>
    /// Inherited class used for lists etc
    /// </summary>
    public class ListPropertyMemento : PropertyMemento
    {
        #region Public properties

        /// <summary>
        /// List index
        /// </summary>
        public int Index { get; private set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="propertyName"></param>
        /// <param name="oldValue"></param>
        /// <param name="index"></param>
        public ListPropertyMemento(object owner, string propertyName, object oldValue, int index) : base(owner, propertyName, oldValue)
        {
            // The index is stored unchecked; negative or out-of-range values are kept as given.
            this.Index = index;
        }
    }

}
