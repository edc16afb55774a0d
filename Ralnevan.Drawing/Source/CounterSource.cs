using System.ComponentModel;

namespace Ralnevan.Drawing.Source
{
	/// <summary>
	/// Source for a counter used as source object for fields
	/// </summary>
	[Ralnevan.Drawing.Base.LocalizedFriendlyName("Source_Counter")]
	public class CounterSource : Ralnevan.Drawing.Base.SourceBase
	{
		#region variables
		/// <summary>
		/// Defaults to 0, which by the Max remarks means no upper limit.
		/// </summary>
		private int		_max;
		/// <summary>
		/// With these defaults a new counter yields 1, 2, 3; with Start 5 and Step 2 it yields 5,
		/// 7, 9.
		/// </summary>
		private int		_start = 1;
		private int		_step = 1;
		#endregion variables
		
		#region constructor
		
		internal CounterSource(Ralnevan.Drawing.Base.SourceFieldBase parent)
			: base (parent)
		{
			this._source = "counter";
		}
		#endregion constructor

		#region properties
		/// <summary>
		/// Start value for counter
		/// </summary>
		[Ralnevan.Drawing.Base.BindableBase.PropertySortOrderAttribute(30)]
        [Ralnevan.Drawing.Base.XmlNameMapping("start",1)]
		[DisplayName("Start")]
		public int Start
		{
			get { return _start; }
			set 
			{
				// Notifies only on a real change, so assigning the current value raises no
				// PropertyHasChanged; Step and Max use the same guard.
				if (_start != value)
				{
					_start = value;
					PropertyHasChanged();
				}
			}
		}

		/// <summary>
		/// Amount the counter is increased with for each rendered copy
		/// </summary>
		[Ralnevan.Drawing.Base.BindableBase.PropertySortOrderAttribute(31)]
		[DisplayName("Step")]
        [Ralnevan.Drawing.Base.XmlNameMapping("step",1)]
		public int Step
		{
			get { return _step; }
			set
			{
				if (_step != value)
				{
					_step = value;
					PropertyHasChanged();
				}
			}
		}

		/// <summary>
		/// Max value for counter. Value over [Max] will init to [Start]. 
		/// </summary>
        /// <remarks>Set zero (0) to disable (max is infinit).</remarks>
		[DisplayName("Max")]
		[Ralnevan.Drawing.Base.BindableBase.PropertySortOrderAttribute(32)]
        [System.ComponentModel.Description("Max value for counter. Value over [Max] will init to [Start]. Set zero (0) to disable (max is infinit).")]
        [Ralnevan.Drawing.Base.XmlNameMapping("max", 0)]
		public int Max
		{
			get { return _max; }
			set 
			{
				if (_max != value)
				{
					_max = value;
					PropertyHasChanged();
				}
			}
		}
		#endregion properties
	}
}
