/*
 * A dictionary with string keys that matches keys regardless of case under the current culture. It
 * does this by passing a private comparer to each base constructor.
 */
using System.Collections.Generic;

namespace Ralnevan.Scripting.Shared.Rendering
{
	public class CaseInsensitiveDictionary<T> : Dictionary<string, T>
	{
		#region Constructors

		public CaseInsensitiveDictionary()
			: base(new CaseInsensitiveComparer())
		{
		}

		public CaseInsensitiveDictionary(Dictionary<string, T> dict)
			: base(dict, new CaseInsensitiveComparer())
		{
		}

		#endregion

		#region "CaseInsensitiveComparer" class

		private class CaseInsensitiveComparer : IEqualityComparer<string>
		{
			public bool Equals(string x, string y)
			{
				return x.Equals(y, System.StringComparison.CurrentCultureIgnoreCase);
			}

			public int GetHashCode(string obj)
			{
				// The key is lower-cased before hashing, so keys that Equals treats as equal, such
				// as "Font" and "FONT", get the same hash.
				return obj.ToLower().GetHashCode();
			}
		}

		#endregion
	}
}
