using Ralnevan.Drawing.Base;
using System.ComponentModel;
using System.Drawing;

namespace Ralnevan.Drawing.Fonts
{
    /// <summary>
    /// Base for all format font implementations (not the SourceBase for dynamic field fonts).
    /// </summary>
    public abstract class FontBase : BindableBase
    {
        #region Private variables

        private string _name;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize an abstract Font.
        /// </summary>
        /// <param name="name">Name of the font.</param>
        public FontBase(string name)
        {
            // Assigning the field directly raises no change notification while the object is being
            // built.
            this._name = name;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Get/set name of font.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                // String != compares by value, so assigning equal text raises no notification and
                // only a real change calls PropertyHasChanged.
                if (this._name != value)
                {
                    this._name = value;
                    this.PropertyHasChanged();
                }
            }
        }

        #endregion
    }
}
