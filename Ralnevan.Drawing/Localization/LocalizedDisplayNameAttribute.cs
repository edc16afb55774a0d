/*
 * A display-name attribute that replaces its default text with a localized string the first time
 * DisplayName is read, looked up by the key given to the constructor.
 */
using System;
using System.ComponentModel;

namespace Ralnevan.Drawing.Localization
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple=false, Inherited=true)]
	public class LocalizedDisplayNameAttribute : DisplayNameAttribute
	{
		private bool _isLocalized;
		private string _key;

		public LocalizedDisplayNameAttribute(string key, string displayName)
			:base(displayName)
		{
			_isLocalized = false;
			_key = key;
		}

		public override string DisplayName 
		{
			get
			{
				if (!_isLocalized) 
				{
					// The flag is set before the lookup, so the lookup runs at most once. The
					// default name is passed as the fallback.
					_isLocalized = true;
					string displayNameKey = _key;
					DisplayNameValue = Localization.GetLocalizedString(displayNameKey, DisplayNameValue);
				}
				return base.DisplayName;
			}
		}
	}
}
