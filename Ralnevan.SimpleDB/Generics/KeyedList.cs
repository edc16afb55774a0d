/*
 * Wraps an OrderedDictionary so items can be stored under a string key and read back by key or by
 * position, with values cast to T on the way out. Insertion order is kept, and enumeration and
 * ToArray both follow it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Ralnevan.SimpleDB.Generics
{
	public class KeyedList<T> : IEnumerable
	{
		private OrderedDictionary _od;

		public KeyedList()
		{
			_od = new OrderedDictionary();
		}

		#region easy to use methodsd

		public void Add(string key, T item)
		{
			// A duplicate key makes OrderedDictionary throw an ArgumentException.
			_od.Add(key, item);
		}

		public T this[string key]
		{
			get
			{
				// A missing key yields null from the dictionary, and this cast passes it on for
				// reference types.
				return (T)_od[key];
			}
			set
			{
				this._od[key] = value;
			}
		}

		public T this[int index]
		{
			get
			{
				
				return (T)this._od[index];
			}
			set
			{
				this._od[index] = value;
			}
		}
		
		public int Count
		{
			get
			{
				return this._od.Count;
			}
		}

		public void Clear()
		{
			this._od.Clear();
		}

		public void Remove(string key)
		{
			this._od.Remove(key);
		}
		public T[] ToArray()
		{
			T[] a  = new T[_od.Count];
			_od.Values.CopyTo(a , 0);
			return a;
		}

		public bool Exists(string key)
		{
			return _od.Contains(key);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _od.Values.GetEnumerator();
		}

		#endregion

		public ICollection Keys
		{
			get { return this._od.Keys; }
		}	
		
		public ICollection Values
		{
			get { return this._od.Values; }
		}
	}
}
