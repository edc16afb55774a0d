/*
 * Maps field property names to values, with keys matched regardless of case, and computes a hash
 * code from the property values.
 */
using System.Collections.Generic;

namespace Ralnevan.Scripting.Shared.Rendering
{
	public class FieldPropertyList : CaseInsensitiveDictionary<object>
	{
		public FieldPropertyList()
		{
		}

		public FieldPropertyList(Dictionary<string, object> dict)
			: base(dict)
		{
		}

		public override int GetHashCode()
		{
			int res = 0;
			// Summing the value hashes makes the result independent of the order of enumeration.
			foreach (KeyValuePair<string, object> pair in this)
			{
				switch (pair.Key.ToLower())
				{
					// Entries under hposition, vposition and dataext are skipped, so lists that
					// differ only in these entries hash alike.
					case "hposition":
						break;
					case "vposition":
						break;
					case "dataext":
						break;
					default:
						res += pair.Value.GetHashCode();
						break;
				}
			}

			return res;
		}
	}
}
