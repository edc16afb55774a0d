using System;

namespace Ralnevan.Drawing.Base
{
	[AttributeUsage(AttributeTargets.Class)]
	public class SourceTypesAllowedAttribute : Attribute
	{
		private Type[] _sourceTypes;
		
		/// <summary>
		/// Specifies which source types that can be used by objects derived by FieldBase.
		/// </summary>
		/// <param name="sourceTypes"></param>
		public SourceTypesAllowedAttribute(params Type[] sourceTypes)
		{
			// Zero arguments give an empty array; the array is stored as passed, without copying.
			_sourceTypes = sourceTypes;
		}

		public Type[] SourceTypes
		{
			get { return _sourceTypes; }
		}
	}
}
