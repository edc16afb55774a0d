/*
 * Supplies a property description translated through Localization with the given key, falling back
 * to the supplied text. The translation is fetched on first read and cached, so the UI culture at
 * that moment fixes it for the attribute's lifetime. DescriptionOriginal returns the untranslated
 * text.
 */
using System;
using System.ComponentModel;

using System.Resources;


namespace Ralnevan.Drawing.Localization
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private string _key;
        private string _locDesc = null;

        public LocalizedDescriptionAttribute(string key, string desc)
            : base(desc)
        {
            _key = key;
        }

        public override string Description
        {
            get
            {
                if (_locDesc == null)
                {
                    _locDesc = Localization.GetLocalizedString(_key, DescriptionValue);
                }
                return _locDesc;
            }
        }
        
        public string DescriptionOriginal
        {
            get { return DescriptionValue; } 
        }
    }
}
