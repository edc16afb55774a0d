using System;

namespace Ralnevan.Drawing.Base
{
	[AttributeUsage(AttributeTargets.Class)]
	public class SourceTypesNotAllowedAttribute : Attribute
	{
		private Type[] _sourceTypes;
		
		/// <summary>
		/// Specifies which source types that can not be used 
		/// by objects derived by FieldBase together with the -like property.
		/// </summary>
		/// <param name="sourceTypes"></param>
		public SourceTypesNotAllowedAttribute(params Type[] sourceTypes)
		{
			// Zero arguments give an empty array; the array given is kept as is, not copied.
			_sourceTypes = sourceTypes;
		}

		public Type[] SourceTypes
		{
			get { return _sourceTypes; }
		}
	}
}
