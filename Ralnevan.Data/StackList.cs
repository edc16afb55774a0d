/*
 * A stack backed by a List of T. Push appends, and Pop and Peek work on the last element, while
 * PeekAt and RemoveAt reach any element by a 0-based index counted from the bottom, with the
 * oldest item at 0. Pop and Peek throw InvalidOperationException on an empty stack; PeekAt and
 * RemoveAt throw ArgumentException for an index outside 0 to Count-1.
 */
using System;
using System.Collections.Generic;

namespace Ralnevan.Data
{
    public class StackList<T>
    {
        private List<T> _list;

        public StackList()
        {
            _list = new List<T>();
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public void Clear()
        {
            _list.Clear();
        }

        /// <summary>
        /// The new item's position equals Count before the call, which lets callers note its
        /// position in advance.
        /// </summary>
        public void Push(T value)
        {
            _list.Add(value);
        }

        public T Pop()
        {
            if (_list.Count == 0)
                throw new System.InvalidOperationException("The StackList is empty.");

            int index = _list.Count - 1;
            T value = _list[index];
            _list.RemoveAt(index);

            return value;
        }

        public T Peek()
        {
            if (_list.Count == 0)
                throw new System.InvalidOperationException("The StackList is empty.");

            int index = _list.Count - 1;
            return _list[index];
        }

        /// <summary>
        /// Peek at specific item
        /// </summary>
        /// <param name="id">0-based item index</param>
        /// <returns>Stack item at that index</returns>
        public T PeekAt(int id)
        {
            // An empty stack is reported with InvalidOperationException before the range check
            // runs.
            if (_list.Count == 0)
                throw new System.InvalidOperationException("The StackList is empty.");

            if (id < 0 || id >= _list.Count)
                throw new System.ArgumentException("Invalid id.");

            return _list[id];
        }

        /// <summary>
        /// Remove object from specified index
        /// </summary>
        /// <param name="id">0-based index in stack</param>
        public void RemoveAt(int id)
        {
            // Emptiness and range are reported with the same ArgumentException.
            if (_list.Count == 0 || id >= _list.Count || id < 0)
                throw new System.ArgumentException("Invalid index (id)");

            _list.RemoveAt(id);
        }
    }
}
