/*
 * Shows a category name looked up by key through Localization.GetLocalizedString, falling back to
 * the category text given at construction. The first lookup is cached and reused.
 */
namespace Ralnevan.Drawing.Localization
{
    public class LocalizedCategoryAttribute : System.ComponentModel.CategoryAttribute
    {
        private string _key;
        private string _locCategoryValue;

        public LocalizedCategoryAttribute(string key, string category):base(category)
        {
            _key = key;
        }

        /// <summary>
        /// Hides the base Category; code holding a CategoryAttribute reference reaches the lookup
        /// through the GetLocalizedString override instead.
        /// </summary>
        public string Category
        {
            get
            {
                if (_locCategoryValue == null)
                {
                    _locCategoryValue = Localization.GetLocalizedString(_key, base.Category);
                }
                return _locCategoryValue;
            }
        }

        public string CategoryOriginal
        {
            get
            {
                return base.Category;
            }
        }

        /// <summary>
        /// The value argument is ignored; the lookup uses the stored key with the base category as
        /// fallback, and the same cache as Category.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            if (_locCategoryValue == null)
            {
                _locCategoryValue = Localization.GetLocalizedString(_key, base.Category);
            }
            return _locCategoryValue;
        }
    }
}
