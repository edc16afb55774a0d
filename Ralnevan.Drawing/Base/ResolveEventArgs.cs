/*
 * Carries a resolve request of a given enumResolveType to a handler and brings back its outcome.
 * Constructors tie the type to its input: a ListValues request comes with a type-descriptor
 * context, and a property list can only be attached to a RenderBitmap request. The handler stores
 * either Result or Exception, and Success reflects whether an exception was stored.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Ralnevan.Scripting.Shared.Rendering;

namespace Ralnevan.Drawing.Base
{
	public class ResolveEventArgs : System.EventArgs
	{
		private enumResolveType _resolveType;
		private ITypeDescriptorContext _context;
		private FieldPropertyList _properties;
		private object _result;
		private Exception _exception;
		private Control _control;

		/// <summary>
		/// Accepts every type but ListValues, which must use the context constructor instead.
		/// </summary>
		public ResolveEventArgs(enumResolveType type)
		{
			if (type  ==  enumResolveType.ListValues)
				throw new ApplicationException ("Illegal class instantiation");
			_resolveType = type;
		}

		public ResolveEventArgs(enumResolveType type, ITypeDescriptorContext context)
		{
			if (type  !=  enumResolveType.ListValues)
				throw new ApplicationException ("Illegal class instantiation");
			_resolveType = type;
			_context = context;
		}

		/// <summary>
		/// Rejects any type other than RenderBitmap.
		/// </summary>
		public ResolveEventArgs(enumResolveType type, FieldPropertyList properties)
		{
			if (type  !=  enumResolveType.RenderBitmap)
				throw new ApplicationException ("Illegal class instantiation");
			_resolveType = type;
			_properties = properties;
		}

		public enumResolveType ResolveType
		{
			get {return _resolveType; }
		}

		public ITypeDescriptorContext	Context
		{
			get { return _context; }
			set { _context = value;}
		}

		public FieldPropertyList	Properties
		{
			get { return _properties; }
			set { _properties = value;}
		}

		public object Result
		{
			get { return _result; }
			set { _result = value; }
		}

		public Exception Exception
		{
			get { return _exception; }
			set { _exception = value; }
		}

		/// <summary>
		/// A new instance reports success even before any Result is set, because only a stored
		/// exception makes this false.
		/// </summary>
		public Boolean Success
		{
			get { return (_exception == null); }
		}

		public Control Control
		{
			get { return _control; }
		}

		/// <summary>
		/// Internal, so outside callers can read Control but not replace it.
		/// </summary>
		internal void SetControl(Control ctl)
		{
			_control = ctl;
		}
	}
}
